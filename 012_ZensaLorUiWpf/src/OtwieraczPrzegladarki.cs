using System.Diagnostics;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Wpf;

/// <summary>Otwiera adres (strona, mailto:) programem, który system ma do niego przypisany.</summary>
public sealed class OtwieraczPrzegladarki : IOtwieraczAdresu
{
    public bool Otworz(string adres)
    {
        if (string.IsNullOrWhiteSpace(adres)) return false;
        try
        {
            using var proces = Process.Start(new ProcessStartInfo(adres) { UseShellExecute = true });
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
