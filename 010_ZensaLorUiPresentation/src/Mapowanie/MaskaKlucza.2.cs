using System;
using System.Linq;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    public static class MaskaKlucza
    {
        private const string Grupa = "••••";

        public const int WidoczneGrupy = 2;

        /// <summary>Tyle końcowych znaków klucza podaje się w zgłoszeniu.</summary>
        public const int ZnakowDoZgloszenia = 4;

        /// <summary>
        /// Klucz z widocznymi pierwszymi grupami; pozostałe grupy są zasłonięte, forma grup zostaje zachowana.
        /// </summary>
        public static string Zasloń(string klucz)
        {
            if (string.IsNullOrWhiteSpace(klucz))
                return string.Empty;

            // Keys without dashes, or with at most two groups, are fully hidden as a single group,
            // so their length is not revealed either.
            var grupy = klucz.Split('-');
            if (grupy.Length <= WidoczneGrupy)
                return Grupa;

            for (var i = WidoczneGrupy; i < grupy.Length; i++)
                grupy[i] = Grupa;

            return string.Join("-", grupy);
        }

        public static string Koncowka(string klucz)
        {
            if (string.IsNullOrWhiteSpace(klucz))
                return "(brak)";

            // Dashes are removed before cutting, e.g. "AB-CD-EF12" gives "EF12"; keys of 4
            // characters or less are returned whole.
            var bezSeparatorow = klucz.Replace("-", string.Empty);
            var koncowka = bezSeparatorow.Length > ZnakowDoZgloszenia
                ? bezSeparatorow.Substring(bezSeparatorow.Length - ZnakowDoZgloszenia)
                : bezSeparatorow;

            return koncowka;
        }

        /// <summary>Jak długo klucz pozostaje odsłonięty.</summary>
        public static TimeSpan CzasOdsloniecia => TimeSpan.FromSeconds(20);
    }
}
