namespace ZensaLor.Ui.Presentation.Modele
{
    /// <summary>
    /// Stan funkcji - odrebny od stanu licencji calej.
    /// </summary>
    public enum StanFunkcji
    {
        /// <summary>
        /// Aktywna is zero, so an unset feature state reads as Aktywna, not PozaLicencja.
        /// </summary>
        Aktywna,
        KonczySie,
        Wygasla,
        PozaLicencja,
        CzekaNaPlatnosc
    }
}
