/*
 * Every member answers at once through Task.FromResult, without I/O. The only state is the reason
 * string fixed in the constructor, which each budget and refusal repeats.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Rozliczenie, gdy licencjonowanie nie działa (wyłączone albo nie wystartowało):
    /// każdy budżet to <see cref="BudzetFunkcji.Brak"/> z podanym powodem, a każde zgłoszenie
    /// zużycia jest odmawiane. Bufora nie ma, więc nie ma też zaległości.
    /// </summary>
    internal sealed class RozliczenieWylaczone : IRozliczenieFunkcji
    {
        private readonly string _powod;

        public RozliczenieWylaczone(string powod)
        {
            // A null or whitespace reason is replaced with the default text, so every answer
            // carries a non-empty reason.
            _powod = string.IsNullOrWhiteSpace(powod) ? "licencjonowanie nie działa" : powod;
        }

        /// <summary>
        /// A null feature code becomes an empty string, here and in both refusals.
        /// </summary>
        public Task<BudzetFunkcji> BudzetFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default)
            => Task.FromResult(BudzetFunkcji.Brak(kodFunkcji ?? string.Empty, _powod));

        public Task<WynikZuzycia> ZglosZuzycieAsync(string kodFunkcji, int ilosc, string? nip = null, CancellationToken cancellationToken = default)
            => Task.FromResult(WynikZuzycia.Odmowa(kodFunkcji ?? string.Empty, ilosc, _powod, PowodOdmowyZuzycia.LicencjaNiewazna));

        /// <summary>
        /// Token usage is refused with an amount of 0, because the token counts are not turned into
        /// an amount here.
        /// </summary>
        public Task<WynikZuzycia> ZglosZuzycieTokenowAsync(string kodFunkcji, ZuzycieTokenow tokeny, string? nip = null, string? kluczIdempotencji = null, CancellationToken cancellationToken = default)
            => Task.FromResult(WynikZuzycia.Odmowa(kodFunkcji ?? string.Empty, 0, _powod, PowodOdmowyZuzycia.LicencjaNiewazna));

        /// <summary>
        /// With nothing buffered, settling reports 0 items here and WynikRozliczeniaZaleglosci.Nic
        /// in the detailed form.
        /// </summary>
        public Task<int> RozliczZaleglosciAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(0);

        public Task<WynikRozliczeniaZaleglosci> RozliczZaleglosciSzczegolowoAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(WynikRozliczeniaZaleglosci.Nic);

        public Task<int> ZaleglosciFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default)
            => Task.FromResult(0);
    }
}
