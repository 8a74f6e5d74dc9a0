using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Takes the key as a plain string, not a PozycjaLicencji like the payment calls do.
    /// </summary>
    public interface IOperacjeStanowiska
    {
        /// <summary>Zwalnia stanowisko, ktore ma wskazany klucz na tej maszynie.</summary>
        Task<WynikZwolnienia> ZwolnijAsync(string kluczLicencji, CancellationToken anulowanie);
    }
}
