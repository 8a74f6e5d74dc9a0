namespace ZensaLor.Ui.Presentation
{
    /// <summary>Otwiera adres w przegladarce domyslnej.</summary>
    public interface IOtwieraczAdresu
    {
        /// <summary>
        /// This call is synchronous, unlike the rest. The bool result tells the caller whether
        /// opening the address worked.
        /// </summary>
        bool Otworz(string adres);
    }
}
