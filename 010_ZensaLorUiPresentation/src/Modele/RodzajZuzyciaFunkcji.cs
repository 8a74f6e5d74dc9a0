namespace ZensaLor.Ui.Presentation.Modele
{
    /// <summary>Rodzaj zuzycia funkcji - sztuki czy tokeny.</summary>
    public enum RodzajZuzyciaFunkcji
    {
        /// <summary>
        /// Sztuki is zero, so a usage kind that was never set reads as Sztuki.
        /// </summary>
        Sztuki,
        Tokeny
    }
}
