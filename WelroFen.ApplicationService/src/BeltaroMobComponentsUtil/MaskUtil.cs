using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public static class MaskUtil
    {
        private static int colunas = 38;

        /// <summary>
        /// Método responsável por em um ambiente de Lista do tipo Texto
        /// remover quebras de linha e acentos e reorganizar o centralizamento em que o texto é apresentado
        /// </summary>
        /// <param name="footer">Ponteiro da lista</param>
        /// <param name="item">item que compõe a lista</param>
        /// <param name="chave">Auxiliar para tratamento especial que uma chave de cupom NFCe exige</param>
        /// <param name="descItem">Auxiliar para tratamento onde o nome do item exija uma colocação específica que já está implementada no método</param>
        /// <returns></returns>
        public static List<string> SetLine(this List<string> footer, string item, bool chave = false, bool descItem = false)
        {
            // Null becomes empty so the Regex and Normalize calls below never receive null.
            item = string.IsNullOrEmpty(item) ? string.Empty : item;

            // Line breaks are removed rather than replaced, so words on either side of a break run
            // together.
            item = Regex.Replace(item, @"(\n|\r)+", string.Empty);
            // FormD splits accented letters into base letter plus combining mark; dropping the
            // marks turns "Cartão" into "Cartao".
            item = new string((from ch in item.Normalize(NormalizationForm.FormD)
                               where CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark
                               select ch).ToArray());


            if (descItem)
                footer.Add(item);
            else if (chave)
            {
                // Key text is wrapped at 44 but each piece is centred in 38 columns; Center pads
                // only, so a piece longer than 38 stays longer.
                foreach (var linha in item.Wrap(44))
                {
                    footer.Add(item = StringUtil.Center(linha.Trim(), colunas));
                }
            }
            else
                footer.Add(StringUtil.Center(item, colunas));

            return footer;
        }

        /// <summary>
        /// Same clean-up as the list overload, but the optional flags come in the opposite order,
        /// so positional calls must match this signature.
        /// </summary>
        public static StringBuilder SetLine(this StringBuilder footer, string item, bool descItem = false, bool chave = false)
        {
            item = string.IsNullOrEmpty(item) ? string.Empty : item;

            item = Regex.Replace(item, @"(\n|\r)+", string.Empty);
            item = new string((from ch in item.Normalize(NormalizationForm.FormD)
                               where CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark
                               select ch).ToArray());


            if (descItem)
                footer.AppendLine(item);
            else if (chave)
            {
                foreach (var linha in item.Wrap(44))
                {
                    footer.AppendLine(item = StringUtil.Center(linha.Trim(), colunas));
                }
            }
            else
                footer.AppendLine(StringUtil.Center(item, colunas));

            return footer;
        }


        public static List<string> FormataSmartCartao(string comprovante)
        {
            return SetLine(new List<string>(), comprovante);
        }
        /// <summary>
        /// Método responsável por personalizar um valor em ulong para qualquer máscara de preferência
        /// </summary>
        /// <param name="format"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Custom(string format, string text)
        {
            // Throws FormatException for non-digits and OverflowException for negatives or values
            // above ulong range.
            return Convert.ToUInt64(text).ToString(format);
        }
        /// <summary>
        /// Máscara de CPF
        /// </summary>
        /// <param name="cpf"></param>
        /// <returns></returns>
        public static string CPF(string cpf)
        {
            if (string.IsNullOrEmpty(cpf))
                return string.Empty;

            // Parsed as double, so leading zeros are restored by the mask; e.g. "1234567890" gives
            // "012.345.678-90".
            return Convert.ToDouble(cpf.ToString()).ToString(@"000\.000\.000\-00");
        }

        /// <summary>
        /// Máscara de CNPJ
        /// </summary>
        /// <param name="cnpj"></param>
        /// <returns></returns>
        public static string CNPJ(string cnpj)
        {
            if (string.IsNullOrEmpty(cnpj))
                return string.Empty;

            // A 14-digit value fits in ulong; "11222333000181" gives "11.222.333/0001-81".
            return Convert.ToUInt64(cnpj.ToString()).ToString(@"00\.000\.000\/0000\-00");
        }
    }
}
