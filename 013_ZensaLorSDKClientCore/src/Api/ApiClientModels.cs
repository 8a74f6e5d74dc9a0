using System;
using System.Collections.Generic;
using System.Linq;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Informacje o limicie i użyciu konkretnej funkcji/modułu licencji.
    /// </summary>
    public class FeatureUsageInfo
    {
        /// <summary>Kod funkcji (np. "PRO_VIES").</summary>
        public string FeatureCode { get; set; } = string.Empty;

        /// <summary>Nazwa funkcji.</summary>
        public string FeatureName { get; set; } = string.Empty;

        /// <summary>Czy funkcja jest włączona w licencji (czy ważna).</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Czy funkcja ma zdefiniowany limit.</summary>
        public bool HasUsageLimit { get; set; }

        /// <summary>
        /// Miesięczny limit. <c>null</c> = bez limitu
        /// (gdy <see cref="HasUsageLimit"/> = <c>false</c>).
        /// </summary>
        public int? MonthlyLimit { get; set; }

        /// <summary>Aktualne zużycie w bieżącym okresie.</summary>
        public int UsageCount { get; set; }

        /// <summary>Pozostałe użycia.</summary>
        public int? RemainingUsage { get; set; }

        /// <summary>Początek bieżącego okresu rozliczeniowego.</summary>
        public DateTime? PeriodStart { get; set; }

        /// <summary>Koniec bieżącego okresu rozliczeniowego.</summary>
        public DateTime? PeriodEnd { get; set; }

        /// <summary>Czy funkcja resetuje się co miesiąc.</summary>
        public bool ResetsMonthly { get; set; } = true;

        /// <summary>Data ostatniego użycia.</summary>
        public DateTime? LastUsedAt { get; set; }

        /// <summary>Data ważności funkcji w licencji.</summary>
        public DateTime? ValidTo { get; set; }

        /// <summary>Rodzaj usage.</summary>
        public string? UsageKind { get; set; }

        /// <summary>Jednostka licznika, np. request / scan / document.</summary>
        public string? UsageUnit { get; set; }

        /// <summary>Limit z kontraktu licencji.</summary>
        public int? IncludedLimit { get; set; }

        /// <summary>Ile pozostało w aktywnych pakietach.</summary>
        public int? PackagesRemaining { get; set; }

        public DateTime? PackagesNearestExpiry { get; set; }
        public int? PackagesTotal { get; set; }
        public long? PackagesValueGrosze { get; set; }
        public long? PackagesRemainingValueGrosze { get; set; }
        public string? PackagesCurrency { get; set; }
    }

    /// <summary>
    /// Wynik konsumpcji funkcji.
    /// </summary>
    public class ConsumeFeatureResult
    {
        /// <summary>Czy konsumpcja się powiodła (limit nie został przekroczony).</summary>
        public bool Success { get; set; }

        /// <summary>Pozostałe użycia w okresie.</summary>
        public int? RemainingUsage { get; set; }

        /// <summary>Miesięczny limit funkcji. <c>null</c> = bez limitu.</summary>
        public int? MonthlyLimit { get; set; }

        /// <summary>Koniec okna limitu. <c>null</c> = bez limitu.</summary>
        public DateTime? PeriodEnd { get; set; }

        /// <summary>Wiadomość od serwera.</summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Czy przekroczono limit.
        /// </summary>
        public bool IsLimitExceeded { get; set; }

        /// <summary>Czy moduł jest poza okresem ważności.</summary>
        public bool PozaOkresemWaznosci { get; set; }

        /// <summary>Kod błędu (np. <c>NIP_NIEPRZYPISANY</c>; <c>null</c> gdy Success).</summary>
        public string? ErrorCode { get; set; }

        /// <summary>Czy NIP nie jest przypisany do licencji.</summary>
        public bool NipNieprzypisany { get; set; }

        /// <summary>Ile jednostek naliczono.</summary>
        public int? ChargedQuantity { get; set; }

        public string? UsageKind { get; set; }
        public string? UsageUnit { get; set; }
        public int? IncludedLimit { get; set; }
        public int? PackagesRemaining { get; set; }
        public int? ChargedFromPackages { get; set; }

        /// <summary>Czy funkcja resetuje się co miesiąc.</summary>
        public bool ResetsMonthly { get; set; } = true;

        /// <summary>Czy moduł jest po terminie ważności.</summary>
        public bool ModulPoTerminie { get; set; }

        /// <summary>Data ważności funkcji.</summary>
        public DateTime? FeatureValidTo { get; set; }
    }

    /// <summary>
    /// Wynik zgłoszenia naruszenia związanego z zegarem systemowym.
    /// </summary>
    public class ZgloszenieNaruszeniaResult
    {
        /// <summary>Czy serwer przyjął zgłoszenie.</summary>
        public bool Przyjete { get; set; }

        /// <summary>Czy licencja jest zablokowana.</summary>
        public bool LicencjaZablokowana { get; set; }

        /// <summary>Które z kolei to naruszenie.</summary>
        public int KtoryRaz { get; set; }

        /// <summary>Wiadomość od serwera.</summary>
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>
    /// Stan blokady spowodowanej fałszowaniem daty systemowej.
    /// </summary>
    public class StanBlokadyZegaraResult
    {
        /// <summary>Czy licencja jest zablokowana.</summary>
        public bool Zablokowana { get; set; }

        /// <summary>Które z kolei to naruszenie.</summary>
        public int KtoryRaz { get; set; }

        /// <summary>Kiedy ostatnio zgłoszono naruszenie; <c>null</c> gdy nie było naruszeń.</summary>
        public DateTime? OstatnieZgloszenie { get; set; }
    }

    /// <summary>
    /// Jedno okno progowe: maksymalnie <see cref="Limit"/> zapytań w obrębie
    /// okresu <see cref="Okres"/>.
    /// </summary>
    public readonly struct OknoLimitu
    {
        /// <param name="limit">Maksymalna liczba zapytań w obrębie okna; dodatnia.</param>
        /// <param name="okres">Długość okna; dodatnia.</param>
        public OknoLimitu(int limit, System.TimeSpan okres)
        {
            if (limit <= 0) throw new System.ArgumentOutOfRangeException(nameof(limit), "Limit musi byc dodatni.");
            if (okres <= System.TimeSpan.Zero) throw new System.ArgumentOutOfRangeException(nameof(okres), "Okres musi byc dodatni.");
            Limit = limit;
            Okres = okres;
        }

        /// <summary>Maksymalna liczba zapytań w obrębie jednego okna.</summary>
        public int Limit { get; }

        /// <summary>Długość okna.</summary>
        public TimeSpan Okres { get; }
    }

    /// <summary>
    /// Ogranicznik natężenia zapytań z sekwencyjnym dostępem na żądanie.
    /// </summary>
    /// <remarks>
    /// Zgoda na wysłanie jest wydawana dopiero wtedy, gdy kolejne zapytanie
    /// nie przekroczy żadnego z okien progowych.
    /// </remarks>
    public sealed class LimiterZapytan : System.IDisposable
    {
        /// <summary>
        /// Progi ścieżki licencyjnej: 54 zapytania na minutę i 450 na godzinę.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<OknoLimitu> ProgiSciezkiLicencyjnej { get; } =
            new[]
            {
                new OknoLimitu(54, System.TimeSpan.FromMinutes(1)),
                new OknoLimitu(450, System.TimeSpan.FromHours(1)),
            };

        /// <summary>
        /// This is process-wide and guarded by a lock on itself. Entries are never removed, so a
        /// shared limiter lives as long as the process.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, LimiterZapytan> Wspolne =
            new System.Collections.Generic.Dictionary<string, LimiterZapytan>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Limiter wspólny dla wszystkich klientów wskazujących ten sam serwer.
        /// </summary>
        public static LimiterZapytan Wspolny(string? adresApi)
        {
            var klucz = KluczSerwera(adresApi);
            lock (Wspolne)
            {
                if (!Wspolne.TryGetValue(klucz, out var limiter))
                {
                    // Shared limiters always use the licensing thresholds and the real UTC clock.
                    limiter = new LimiterZapytan { _wspolny = true };
                    Wspolne[klucz] = limiter;
                }
                return limiter;
            }
        }

        private static string KluczSerwera(string? adresApi)
        {
            // All null or blank addresses map to one key and so share one limiter.
            if (string.IsNullOrWhiteSpace(adresApi)) return string.Empty;
            // Różne ścieżki na tym samym hoście → ten sam limiter (jeden serwer).
            return System.Uri.TryCreate(adresApi, System.UriKind.Absolute, out var adres)
                ? adres.GetLeftPart(System.UriPartial.Authority)
                : adresApi.Trim().TrimEnd('/');
        }
        public LimiterZapytan()
            : this(ProgiSciezkiLicencyjnej)
        { }

        private readonly System.Threading.SemaphoreSlim _brama = new System.Threading.SemaphoreSlim(1, 1);
        private readonly System.Collections.Generic.Queue<System.DateTime> _wyslane = new System.Collections.Generic.Queue<System.DateTime>();

        public LimiterZapytan(
            System.Collections.Generic.IReadOnlyList<OknoLimitu> okna,
            System.Func<System.DateTime>? zegar = null,
            System.Func<System.TimeSpan, System.Threading.CancellationToken, System.Threading.Tasks.Task>? poczekaj = null)
        {
            if (okna == null) throw new System.ArgumentNullException(nameof(okna));
            if (okna.Count == 0) throw new System.ArgumentException(
                "Limiter bez okien nie ma czego pilnować.", nameof(okna));

            // The windows are copied, so later changes to the caller's list do not affect this
            // limiter.
            _okna = System.Linq.Enumerable.ToArray(okna);
            // Every timestamp in the queue and the pause comes from this clock, so a supplied
            // clock must be used consistently.
            _zegar = zegar ?? (() => System.DateTime.UtcNow);
            _poczekaj = poczekaj ?? ((ile, token) => System.Threading.Tasks.Task.Delay(ile, token));
        }

        private readonly OknoLimitu[] _okna;
        private readonly System.Func<System.DateTime> _zegar;
        private readonly System.Func<System.TimeSpan, System.Threading.CancellationToken, System.Threading.Tasks.Task> _poczekaj;
        /// <summary>
        /// Read and written only under the lock on _wyslane, like the queue.
        /// </summary>
        private System.DateTime? _wstrzymanieDo;
        private bool _zwolniony;

        /// <summary>
        /// <c>true</c> — limiter wspólny (<see cref="Wspolny"/>): nie zwalniać w <see cref="Dispose"/>.
        /// </summary>
        private bool _wspolny;

        /// <summary>Ile zapytań odnotowano w oknie (diagnostyka, testy).</summary>
        public int WyslaneWOknie
        {
            // This may include entries older than the longest window, because pruning happens only
            // when a wait is computed.
            get { lock (_wyslane) { return _wyslane.Count; } }
        }

        /// <summary>
        /// Czeka, aż wysłanie kolejnego zapytania nie przekroczy żadnego progu,
        /// i odnotowuje jego wysłanie. Wywoływane tuż przed wysłaniem.
        /// </summary>
        public async System.Threading.Tasks.Task PoczekajNaZgodeAsync(
            System.Threading.CancellationToken anulowanie = default)
        {
            // With no limit this returns only once permission is granted, or throws on
            // cancellation.
            await SprobujUzyskacZgodeAsync(System.TimeSpan.MaxValue, anulowanie)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Czeka na zgodę na wysłanie kolejnego zapytania — najwyżej przez
        /// <paramref name="maksCzekania"/>.
        /// </summary>
        /// <returns>
        /// <c>null</c> — zgoda uzyskana (wysłanie odnotowane), można wysyłać;
        /// inaczej ile jeszcze trzeba czekać przed kolejną próbą.
        /// </returns>
        public async System.Threading.Tasks.Task<System.TimeSpan?> SprobujUzyskacZgodeAsync(
            System.TimeSpan maksCzekania,
            System.Threading.CancellationToken anulowanie = default)
        {
            // After Dispose, every request is granted at once and nothing is recorded, so a
            // disposed limiter stops limiting.
            if (_zwolniony) return null;

            // SemaphoreSlim.WaitAsync nie przyjmuje czasu powyżej int.MaxValue ms.
            var bezLimitu = maksCzekania == System.TimeSpan.MaxValue
                || maksCzekania.TotalMilliseconds >= int.MaxValue;
            var stoper = System.Diagnostics.Stopwatch.StartNew();

            // TimeSpan.MaxValue, or anything at or above int.MaxValue ms, is treated as unbounded.
            if (bezLimitu)
            {
                // A single-slot gate lets one caller at a time run the wait loop. Two callers
                // therefore cannot both see the same free slot, and waiters are granted one by
                // one.
                await _brama.WaitAsync(anulowanie).ConfigureAwait(false);
            }
            else if (!await _brama.WaitAsync(maksCzekania, anulowanie).ConfigureAwait(false))
            {
                var ile = IleCzekac(_zegar());
                // The gate wait timed out, so this never returns null here. The caller gets the
                // current estimate, or the full maksCzekania when no window is blocking, and must
                // try again.
                return ile > System.TimeSpan.Zero ? ile : maksCzekania;
            }

            try
            {
                // Time spent waiting for the gate counts against maksCzekania. With no limit it
                // stays zero, and the check below never returns early.
                var odczekane = bezLimitu ? System.TimeSpan.Zero : stoper.Elapsed;
                while (true)
                {
                    anulowanie.ThrowIfCancellationRequested();
                    var teraz = _zegar();
                    var czekaj = IleCzekac(teraz);
                    if (czekaj <= System.TimeSpan.Zero)
                    {
                        // The timestamp is recorded under the same lock and with the same clock
                        // reading used for the check. The request counts from this moment, whether
                        // or not it is sent or succeeds.
                        lock (_wyslane)
                            _wyslane.Enqueue(teraz);
                        return null;
                    }

                    // Okno zwolni się dopiero po czasie dłuższym niż pozostały limit czekania.
                    if (czekaj > maksCzekania - odczekane)
                        return czekaj;

                    await _poczekaj(czekaj, anulowanie).ConfigureAwait(false);
                    // Adds the requested delay, not the measured time, so a delay that overruns is
                    // not charged.
                    odczekane += czekaj;
                }
            }
            finally
            {
                // Released on every exit, including cancellation thrown by the check above or by
                // the delay.
                _brama.Release();
            }
        }

        /// <summary>Ile jeszcze czekać, żeby wysłać — zero gdy wolno teraz.</summary>
        private System.TimeSpan IleCzekac(System.DateTime teraz)
        {
            lock (_wyslane)
            {
                if (_wstrzymanieDo.HasValue)
                {
                    // An active pause overrides the windows, which are not checked until it has
                    // passed.
                    if (_wstrzymanieDo.Value > teraz)
                        return _wstrzymanieDo.Value - teraz;

                    // Wstrzymanie upłynęło.
                    _wstrzymanieDo = null;
                }

                // Usuwa zdarzenia starsze niż najdłuższe okno.
                var najdluzszeOkno = System.TimeSpan.Zero;
                foreach (var okno in _okna)
                    if (okno.Okres > najdluzszeOkno) najdluzszeOkno = okno.Okres;
                // Entries older than the longest window can no longer count in any window. Because
                // a grant needs count < limit, the queue holds at most the longest window's limit,
                // 450 with the default thresholds.
                while (_wyslane.Count > 0 && teraz - _wyslane.Peek() >= najdluzszeOkno)
                    _wyslane.Dequeue();

                var najdluzsze = System.TimeSpan.Zero;
                foreach (var okno in _okna)
                {
                    var liczba = 0;
                    System.DateTime? najstarszeWOknie = null;
                    foreach (var w in _wyslane)
                    {
                        if (teraz - w >= okno.Okres) continue;
                        liczba++;
                        // Timestamps are enqueued in order, so the first one inside the window is
                        // the oldest.
                        if (najstarszeWOknie == null) najstarszeWOknie = w;
                    }
                    if (liczba < okno.Limit) continue;

                    // Miejsce w oknie zwolni się wówczas, gdy zwolni
                    // się najstarsze ze zdarzeń trzymających okno pełne.
                    var czekaj = najstarszeWOknie!.Value.Add(okno.Okres) - teraz;
                    // Every window must have room, so the longest wait across all windows wins.
                    if (czekaj > najdluzsze) najdluzsze = czekaj;
                }
                return najdluzsze;
            }
        }

        /// <summary>Blokuje wysyłanie zapytań na czas wstrzymania (np. 429 / <c>Retry-After</c>).</summary>
        public void ZapamietajOdmowe(System.TimeSpan? poJakimCzasie)
        {
            if (_zwolniony) return;
            var czekaj = poJakimCzasie.HasValue && poJakimCzasie.Value > System.TimeSpan.Zero
                ? poJakimCzasie.Value
                : System.Linq.Enumerable.Min(_okna, o => o.Okres);

            // The pause is measured from the limiter's own clock, not from the server's time.
            var wstrzymanieDo = _zegar().Add(czekaj);
            lock (_wyslane)
                if (!_wstrzymanieDo.HasValue || wstrzymanieDo > _wstrzymanieDo.Value)
                    _wstrzymanieDo = wstrzymanieDo;
        }

        public void Dispose()
        {
            // A shared limiter ignores Dispose, so one client cannot dispose the instance other
            // clients of the same server still use.
            if (_wspolny) return;
            if (_zwolniony) return;
            _zwolniony = true;
            _brama.Dispose();
        }
    }
}
