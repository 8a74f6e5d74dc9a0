using System.Collections.Generic;

namespace Priretia.MigrationAssistant.Core.Parameters
{
    /// <summary>
    /// Pozycja słownika rozwijanego: para klucz techniczny → nazwa ludzka.
    /// Parametr przechowuje sam <see cref="Klucz"/>; <see cref="Etykieta"/> jest tylko prezentacją.
    /// </summary>
    public sealed class SlownikPozycja
    {
        /// <summary>
        /// Either argument may be null; ToString falls back from the label to the key.
        /// </summary>
        public SlownikPozycja(string klucz, string etykieta)
        {
            Klucz = klucz;
            Etykieta = etykieta;
        }

        public string Klucz { get; }
        public string Etykieta { get; }

        /// <summary>
        /// When there is no label, the technical key is shown, so the dropdown never shows an empty
        /// entry for a keyed item.
        /// </summary>
        public override string ToString() => Etykieta ?? Klucz;
    }

    /// <summary>
    /// Nazwy słowników rozwijanych używanych przez parametry zadań.
    /// </summary>
    public static class Slowniki
    {
        /// <summary>Typy dokumentów handlowych GT.</summary>
        public const string TypyDokHandlowych = "TypyDokHandlowych";
        /// <summary>Typy dokumentów magazynowych GT.</summary>
        public const string TypyDokMagazynowych = "TypyDokMagazynowych";
        /// <summary>Typy dokumentów kontrahenta GT.</summary>
        public const string TypyDokKontrahenta = "TypyDokKontrahenta";
        /// <summary>Magazyny GT.</summary>
        public const string Magazyny = "Magazyny";
        /// <summary>Grupy kontrahentów GT.</summary>
        public const string GrupyKontrahentow = "GrupyKontrahentow";
        /// <summary>Grupy towarów GT.</summary>
        public const string GrupyTowarow = "GrupyTowarow";
        /// <summary>Formy płatności GT.</summary>
        public const string FormyPlatnosci = "FormyPlatnosci";
        /// <summary>Stawki VAT GT.</summary>
        public const string StawkiVat = "StawkiVat";
        /// <summary>Jednostki miary GT.</summary>
        public const string JednostkiMiary = "JednostkiMiary";
        /// <summary>Pola własne kontrahentów GT.</summary>
        public const string PolaWlasneKontrahentow = "PolaWlasneKontrahentow";
        /// <summary>Cechy kontrahentów GT.</summary>
        public const string CechyKontrahentow = "CechyKontrahentow";
        /// <summary>Flagi kontrahentów GT.</summary>
        public const string FlagiKontrahentow = "FlagiKontrahentow";
        /// <summary>Flagi towarów GT.</summary>
        public const string FlagiTowarow = "FlagiTowarow";
        /// <summary>Pola własne towarów GT.</summary>
        public const string PolaWlasneTowarow = "PolaWlasneTowarow";
        /// <summary>Operatorzy GT.</summary>
        public const string Operatorzy = "Operatorzy";
        /// <summary>Cenniki GT.</summary>
        public const string Cenniki = "Cenniki";

        /// <summary>Spis wszystkich nazw słowników.</summary>
        public static IReadOnlyList<string> Wszystkie { get; } = new[]
        {
            TypyDokHandlowych, TypyDokMagazynowych, TypyDokKontrahenta, Magazyny,
            GrupyKontrahentow, GrupyTowarow, FormyPlatnosci, StawkiVat, JednostkiMiary,
            PolaWlasneKontrahentow, PolaWlasneTowarow, CechyKontrahentow, FlagiKontrahentow,
            FlagiTowarow, Operatorzy, Cenniki,
        };
    }
}
