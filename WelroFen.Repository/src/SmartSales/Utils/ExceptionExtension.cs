using System;

namespace WelroFen.Repository.SmartSales.Utils
{
    public static class ExceptionExtension
    {
        /// <summary>
        /// Joins the messages of the whole InnerException chain, one per line, after removing the
        /// Entity Framework wrapper phrases.
        /// </summary>
        public static string GetCompleteExceptionMessage(this Exception source)
        {
            var message = string.Empty;
            Action<Exception> concat = null;

            concat = e =>
            {
                if (e != null)
                {
                    // The newline goes only before the second and later messages, so the result
                    // has no leading separator.
                    message += (message != string.Empty ? "\n" : "") + e.Message.Replace(
                                   "An error occurred while executing the command definition.",
                                   "").Replace("See the inner exception for details.", "").TrimEnd();
                    concat(e.InnerException);
                }
            };

            concat(source);

            return message;
        }
    }
}
