using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Zwalnia stanowisko licencji na serwerze licencji.
/// </summary>
public interface IOperacjeStanowiska
{
    /// <summary>
    /// Zwalnia stanowisko tego komputera na licencji o podanym kluczu.
    /// </summary>
    Task<WynikZwolnienia> ZwolnijAsync(string kluczLicencji, CancellationToken anulowanie);
}
