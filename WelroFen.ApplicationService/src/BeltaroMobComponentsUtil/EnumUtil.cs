/*
 * Maps a numeric code given as a string to a Portuguese payment-type label for display, falling
 * back to "Outros" for any unlisted code.
 */
namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public static class EnumUtil
    {
        public static string GetEnumDescription(string desc)
        {
            string descricao = string.Empty;
            // Matching is exact string comparison, so "01" or " 1" does not hit case "1"; codes 6
            // to 9, any other text and null all reach default.
            switch (desc)
            {
                case "1":
                    descricao = "Dinheiro";
                    break;
                case "2":
                    descricao = "Cheque";
                    break;
                case "3":
                    descricao = "Cartão de Crédito";
                    break;
                case "4":
                    descricao = "Cartão de Débito";
                    break;
                case "5":
                    descricao = "Crédito Loja";
                    break;
                case "10":
                    descricao = "Vale Alimentação";
                    break;
                case "11":
                    descricao = "Vale Refeição";
                    break;
                case "12":
                    descricao = "Vale Presente";
                    break;
                case "13":
                    descricao = "Vale Combustível";
                    break;
                // Code 99 has its own case but yields the same label as default.
                case "99":
                    descricao = "Outros";
                    break;
                default:
                    descricao = "Outros";
                    break;
            }

            return descricao;
        }
    }
}
