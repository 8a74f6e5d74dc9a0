namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Co widac na glownym panelu.
    /// </summary>
    public enum StanPanelu
    {
        /// <summary>
        /// Declared in StanAplikacji.cs. Aktywna is zero, so an unset StanPanelu reads as Aktywna.
        /// </summary>
        Aktywna,
        Ostrzezenie,
        Zablokowana,
        Demo,
        Spokoj
    }
}
