/*
 * Wraps another IRozliczenieFunkcji with an account-session gate on budget queries. Before a
 * budget is read, the injected delegate is awaited. A non-null reason means there is no active
 * session and yields an empty budget carrying that reason, while null lets the query reach the
 * wrapped instance. Usage reports, backlog replay and backlog sums are forwarded unchanged, so a
 * missing session does not block reporting.
 */
using System;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZensaLor.SDK.Client.Core.Core
    {
        /// <summary>
    /// Rozliczenie, które przed podaniem budżetu funkcji sprawdza czynną sesję konta.
    /// Bez czynnej sesji budżet to <see cref="BudzetFunkcji.Brak"/> z powodem braku sesji;
    /// pozostałe operacje idą wprost do rozliczenia opakowanego.
    /// </summary>
    internal sealed class RozliczenieZaCzynnaSesja : IRozliczenieFunkcji
        {
            private readonly IRozliczenieFunkcji _dalej;
            /// <summary>
            /// Returns null when a session is active and a readable reason otherwise. It receives
            /// the caller's cancellation token.
            /// </summary>
            private readonly Func<System.Threading.CancellationToken, Task<string?>> _powodBrakuSesji;
            private readonly ILogger _dziennik;

            public RozliczenieZaCzynnaSesja(IRozliczenieFunkcji dalej, Func<System.Threading.CancellationToken, Task<string?>> powodBrakuSesji, ILogger? dziennik = null)
            {
                _dalej = dalej ?? throw new ArgumentNullException(nameof(dalej));
                _powodBrakuSesji = powodBrakuSesji ?? throw new ArgumentNullException(nameof(powodBrakuSesji));
                _dziennik = dziennik ?? NullLogger.Instance;
            }

            public async Task<BudzetFunkcji?> BudzetFunkcjiAsync(string kodFunkcji, System.Threading.CancellationToken cancellationToken = default)
            {
                // The delegate runs on every budget query, so no session state is cached between
                // calls.
                var powod = await _powodBrakuSesji(cancellationToken).ConfigureAwait(false);
                if (powod is not null)
                {
                    _dziennik.LogDebug("Budzet funkcji {Funkcja} odmowiony - brak czynnej sesji konta: {Powod}", kodFunkcji, powod);
                    // A null feature code becomes an empty string for the empty budget, and the
                    // wrapped instance is not called.
                    return BudzetFunkcji.Brak(kodFunkcji ?? string.Empty, powod);
                }

                return await _dalej.BudzetFunkcjiAsync(kodFunkcji, cancellationToken).ConfigureAwait(false);
            }

            /// <summary>
            /// Forwarded without the session check, so piece and token reports are sent even while
            /// budgets are refused.
            /// </summary>
            public Task<WynikZuzycia> ZglosZuzycieAsync(string kodFunkcji, int ilosc, string? nip = null, System.Threading.CancellationToken cancellationToken = default)
                => _dalej.ZglosZuzycieAsync(kodFunkcji, ilosc, nip, cancellationToken);

            public Task<WynikZuzycia> ZglosZuzycieTokenowAsync(string kodFunkcji, ZuzycieTokenow tokeny, string? nip = null, string? kluczIdempotencji = null, System.Threading.CancellationToken cancellationToken = default)
                => _dalej.ZglosZuzycieTokenowAsync(kodFunkcji, tokeny, nip, kluczIdempotencji, cancellationToken);

            public Task<int> RozliczZaleglosciAsync(System.Threading.CancellationToken cancellationToken = default)
                => _dalej.RozliczZaleglosciAsync(cancellationToken);

            public Task<WynikRozliczeniaZaleglosci> RozliczZaleglosciSzczegolowoAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                return _dalej.RozliczZaleglosciSzczegolowoAsync(cancellationToken);
            }

            public Task<int> ZaleglosciFunkcjiAsync(string kodFunkcji, System.Threading.CancellationToken cancellationToken = default)
                => _dalej.ZaleglosciFunkcjiAsync(kodFunkcji, cancellationToken);
        }
    }
