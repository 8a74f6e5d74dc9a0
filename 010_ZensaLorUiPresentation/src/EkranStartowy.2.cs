namespace ZensaLor.Ui.Presentation
{
    /// <summary>Ekran, od ktorego program ma sie zaczac.</summary>
    public enum EkranStartowy
    {
        /// <summary>
        /// This is the first member, so an unset EkranStartowy field reads as WlasnaLicencja.
        /// </summary>
        WlasnaLicencja,
        Pulpit,
        Logowanie
    }
}
