/*
 * Provides fixed staging connection settings through static getters, each returning a literal
 * string, so callers need no instance or setup before reading them.
 */
namespace WelroFen.Config
{
    public class UrlStagingConnection
    {
        public static string Url
        {
            get
            {
                return "https://staging-order.example/v1";
            }
        }

        public static string UserName
        {
            get
            {
                return "storeuser";
            }
        }

        public static string Password
        {
            get
            {
                return "<PASSWORD>";
            }
        }
    }
}
