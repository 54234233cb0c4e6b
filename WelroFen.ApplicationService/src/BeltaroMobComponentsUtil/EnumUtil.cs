namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    /// <summary>
    /// Maps payment-type codes held as strings to the Portuguese names printed on the receipt.
    /// </summary>
    public static class EnumUtil
    {
        public static string GetEnumDescription(string desc)
        {
            string der = string.Empty;
            // Codes 6 to 9 and any unknown, empty or non-numeric value fall to the default and
            // print as "Outros", the same as "99".
            switch (desc)
            {
                case "1":
                    der = "Dinheiro";
                    break;
                case "2":
                    der = "Cheque";
                    break;
                case "3":
                    der = "Cartão de Crédito";
                    break;
                case "4":
                    der = "Cartão de Débito";
                    break;
                case "5":
                    der = "Crédito Loja";
                    break;
                case "10":
                    der = "Vale Alimentação";
                    break;
                case "11":
                    der = "Vale Refeição";
                    break;
                case "12":
                    der = "Vale Presente";
                    break;
                case "13":
                    der = "Vale Combustível";
                    break;
                case "99":
                    der = "Outros";
                    break;
                default:
                    der = "Outros";
                    break;
            }

            return der;
        }
    }
}
