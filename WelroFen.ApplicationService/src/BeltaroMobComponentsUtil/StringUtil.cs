using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public static class StringUtil
    {
        /// <summary>
        /// Auxiliar para marcar espaço entre caracteres da string
        /// </summary>
        /// <param name="accessKey"></param>
        /// <param name="position">quantos caracteres são tomados a cada bloco de 4 posições</param>
        /// <returns></returns>
        public static string WriteSpaceByMultiple(string accessKey, int position)
        {
            var change = string.Empty;

            // Steps 4 characters at a time but takes position characters; if position exceeds the
            // characters left, Substring throws.
            for (int i = 0; i < accessKey.Length; i += 4)
            {
                change = change + accessKey.Substring(i, position) + " ";
            }

            return change.TrimEnd();
        }

        /// <summary>
        /// Método de centralização de uma string passando como parâmetros a string conteúdo e a quantidade de caracteres do ponteiro da lista
        /// </summary>
        /// <param name="conteudo">Conteúdo que será centralizado</param>
        /// <param name="index">Colunas que o conteúdo ocupa</param>
        /// <returns></returns>
        public static string Center(string conteudo, int index)
        {
            // Left pad is half the spare width, rounded down, and the rest goes right; "AB" in 7
            // columns gives 2 spaces, "AB", 3 spaces.
            return conteudo.PadLeft(((index - conteudo.Length) / 2) + conteudo.Length).PadRight(index); ;
        }

        /// <summary>
        /// Método responsável por quebrar a string em linhas de até max caracteres
        /// </summary>
        /// <param name="text"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static string[] Wrap(this string text, int max)
        {
            int charCount = 0;
            // Repeated spaces are dropped, so the words are joined back with single spaces.
            var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A single word cannot be split at spaces, so it is cut into 30-character pieces
            // whatever max is.
            if (words.Length == 1)
                return Formata32(words[0]);

            // The running count jumps to the next multiple of max when a word plus its space would
            // reach max, so each group index is one output line.
            return words.GroupBy(w => (charCount += (((charCount % max) + w.Length + 1 >= max)
                                ? max - (charCount % max) : 0) + w.Length + 1) / max)
                .Select(g => string.Join(" ", g.ToArray())).ToArray();
        }


        /// <summary>
        /// Método responsável por formatar cabaçalho a ser apresentado nas listagens dos produtos
        /// </summary>
        /// <param name="codigo"></parem>
        /// <param name="descProduto"></param>
        /// <param name="qtd"></param>
        /// <param name="valorUnit"></param>
        /// <param name="valorTotal"></param>
        /// <param name="desconto"></param>
        /// <param name="acrescimo"></param>
        /// <returns></returns>
        public static List<string> FormataCabecalhoProdutos(
            string codigo,
            string descProduto,
            string qtd,
            string valorUnit,
            string valorTotal,
            string desconto,
            string acrescimo)
        {
            var linha = new List<string>();
            // Description lines hold up to 30 characters to fit beside the 8-column code.
            string[] linhasDescricao = descProduto.Trim().Wrap(30);
            for (int i = 0; i < linhasDescricao.Length; i++)
            {
                if (i == 0)
                    linha.Add(string.Format("{0, -8} {1, -30}", codigo.Trim(), linhasDescricao[i].Trim()).Trim());
                else
                    linha.Add(string.Format("{0, 8} {1, -30}", "", linhasDescricao[i].Trim()));
            }
            // Quantity ends at column 18 and each value takes 10 columns; the :C format does not
            // apply to string arguments.
            linha.Add(string.Format("{0, 18}{1, 10}{2, 10:C}", qtd.Trim(), valorUnit.Trim(), valorTotal.Trim()));
            // Discount is compared as text, so only the exact "0,00" counts as zero.
            if (!string.IsNullOrEmpty(desconto) && !desconto.Equals("0,00"))
                linha.Add("desconto  -R$ " + desconto);

            return linha;
        }

        /// <summary>
        /// Auxiliar para o método FormataCabecalhoProduto
        /// Método auxiliar para formatar string em máscaras de 30 em 30
        /// </summary>
        /// <param name="texto"></param>
        /// <returns></returns>
        public static string[] Formata32(string texto)
        {
            List<string> lst = new List<string>();
            // Each piece is 30 characters, the last takes what remains; 65 characters give 30, 30
            // and 5.
            for (int count = 0; count < texto.Length; count += 30)
            {
                int countResult = 30;

                if (count > 0)
                    countResult = texto.Length - count >= 30 ? 30 : texto.Length - count;

                int countMaximo = countResult;
                if (texto.Length <= countResult)
                    countMaximo = texto.Length;

                lst.Add(texto.Substring(count, countMaximo));
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Método auxiliar para centralizar string
        /// </summary>
        /// <param name="conteudo"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string Centralizar(string conteudo, int index)
        {
            // Math.Max stops a negative count when the text is wider than index; the result is not
            // padded to index.
            int coluna = Math.Max(0, (index - conteudo.Length) / 2);
            string spaceColuna = new string(' ', coluna);

            return spaceColuna + conteudo + spaceColuna;
        }

        public static string AlinhaDireita(string conteudo)
        {
            var titulo = "DDDDDD";
            return titulo;
        }
    }
}
