using System.Net.NetworkInformation;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Szybki, lokalny pomiar sieci dla ekranów, które same nic nie wołają (wykaz ofert).
///
/// <para>Pozwala odróżnić brak połączenia komputera od sytuacji, w której
/// połączenie jest, a zawiodła tylko lista.</para>
/// </summary>
public static class Lacznosc
{
    /// <summary>
    /// This only reports whether any network interface is up, not whether the backend is reachable.
    /// </summary>
    public static bool SiecDostepna()
    {
        try
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
        catch
        {
            // Pomiar jest tylko podpowiedzią — gdy zawiedzie, zakładamy, że sieć jest.
            return true;
        }
    }
}
