using System;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Jak pokazywać klucz licencji na ekranie.
    /// </summary>
    /// <remarks>
    /// Domyślnie widać tylko pierwsze grupy klucza; odsłonięty klucz zostaje na
    /// ekranie przez <see cref="CzasOdsloniecia"/>.
    /// </remarks>
    public static class MaskaKlucza
    {
        private const string Grupa = "••••";

        /// <summary>
        /// Ile grup zostaje odsłoniętych bez żadnego wysiłku użytkownika - dwie, żeby
        /// dało się rozpoznać, którą licencję się ma.
        /// </summary>
        public const int WidoczneGrupy = 2;

        /// <summary>
        /// Ile znaków z końca klucza trafia do zgłoszenia.
        /// </summary>
        public const int ZnakowDoZgloszenia = 4;

        /// <summary>
        /// Klucz zasłonięty - widoczne pierwsze grupy, reszta pod maską.
        /// </summary>
        public static string Zasloń(string klucz)
        {
            if (string.IsNullOrWhiteSpace(klucz)) return string.Empty;

            var grupy = klucz.Split('-');
            // A key with two or fewer groups becomes a single mask group, hiding every group and
            // the group count.
            if (grupy.Length <= WidoczneGrupy) return Grupa;

            for (var i = WidoczneGrupy; i < grupy.Length; i++)
            {
                // Every hidden group is the same four dots, so the mask does not reveal group
                // lengths.
                grupy[i] = Grupa;
            }

            return string.Join("-", grupy);
        }

        /// <summary>
        /// Końcówka klucza do zgłoszenia - tylko ostatnie znaki, bez myślników.
        /// </summary>
        public static string Koncowka(string klucz)
        {
            if (string.IsNullOrWhiteSpace(klucz)) return "(brak)";

            var bez = klucz.Replace("-", string.Empty);
            // Example: "ABCD-EFGH-IJKL" gives "IJKL". A key of four or fewer characters is
            // returned whole.
            return bez.Length <= ZnakowDoZgloszenia ? bez : bez.Substring(bez.Length - ZnakowDoZgloszenia);
        }

        /// <summary>
        /// Jak długo odsłonięty klucz zostaje na ekranie, zanim sam wróci pod maskę.
        /// </summary>
        public static TimeSpan CzasOdsloniecia => TimeSpan.FromSeconds(20);
    }
}
