using System.Net.NetworkInformation;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Sprawdzenie, czy komputer ma dostęp do sieci.
    /// </summary>
    public static class Lacznosc
    {
        /// <summary>
        /// Czy sieć jest dostępna. Gdy nie da się tego ustalić, zawsze <c>true</c>.
        /// </summary>
        public static bool SiecDostepna()
        {
            // A failure to check counts as available, so an undetermined state never stops a
            // request from being tried.
            try { return NetworkInterface.GetIsNetworkAvailable(); }
            catch { return true; }
        }
    }
}
