namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Czy okno licencji wymaga zalogowania: host podał sesję, a nikt nie jest zalogowany.
    /// </summary>
    public static class BramaLogowania
    {
        public static bool Zamknieta(bool hostPodalSesje, bool ktosZalogowany)
        {
            // Without a host-provided session the gate stays open even when nobody is logged in.
            return hostPodalSesje && !ktosZalogowany;
        }
    }
}
