using System;
using System.Linq;

namespace QUARANIA.CrossCutting
{
    /// <summary>
    /// Text helpers for the receipts.
    /// </summary>
    public static class Uteis
    {
        /// <summary>
        /// One receipt line of Colunas characters: Esquerda on the left, Direita on the right and
        /// Preenchimento in between. A left text too long for the line is cut.
        /// </summary>
        public static string CalculaLinha(string Esquerda, string Direita, int Colunas, string Preenchimento)
        {
            Esquerda = Esquerda ?? "";
            Direita = Direita ?? "";
            var preenche = string.IsNullOrEmpty(Preenchimento) ? ' ' : Preenchimento[0];
            var espaco = Colunas - Direita.Length;
            if (Esquerda.Length > espaco)
                Esquerda = Esquerda.Substring(0, Math.Max(espaco, 0));
            return Esquerda + new string(preenche, Math.Max(espaco - Esquerda.Length, 0)) + Direita;
        }

        public static string FormatCNPJ(string CNPJ)
        {
            var d = SoDigitos(CNPJ).PadLeft(14, '0');
            return Convert.ToUInt64(d).ToString(@"00\.000\.000\/0000\-00");
        }

        public static string FormatIE(string IE)
        {
            var d = SoDigitos(IE);
            if (d.Length != 12)
                return IE;
            return Convert.ToUInt64(d).ToString(@"000\.000\.000\.000");
        }

        /// <summary>
        /// The coupon key in groups of four digits, in two lines.
        /// </summary>
        public static string[] CalculaOcteto(string Chave)
        {
            var d = SoDigitos(Chave);
            var grupos = Enumerable.Range(0, (d.Length + 3) / 4).Select(i => d.Substring(i * 4, Math.Min(4, d.Length - i * 4))).ToList();
            var metade = (grupos.Count + 1) / 2;
            return new[] { string.Join(" ", grupos.Take(metade)), string.Join(" ", grupos.Skip(metade)) };
        }

        private static string SoDigitos(string texto)
        {
            return new string((texto ?? "").Where(char.IsDigit).ToArray());
        }
    }
}
