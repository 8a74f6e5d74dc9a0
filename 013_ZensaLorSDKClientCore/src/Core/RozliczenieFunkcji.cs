/*
 * Bills paid licence features through ILicenseClient: it builds a feature's usage budget, reports
 * piece and token consumption, and replays entries left in an optional usage buffer. Budgets take
 * the server's numbers and, unless the server already counted it, subtract the buffered backlog.
 * Each report carries an idempotency key and ends as a WynikZuzycia outcome (reported, refused,
 * skipped or lost); only a server-accepted report bumps in-memory usage. Backlog replay reuses
 * each entry's stored key and NIP, closes entries from another licence unsent, stops at the first
 * transport failure and refreshes cached licence data after a complete pass.
 */
using System;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Rozliczenie płatnych funkcji licencji: budżet użycia, zgłaszanie zużycia sztuk i tokenów
    /// oraz domykanie zaległości z bufora zużycia.
    ///
    /// Gdy łączność padnie przy zgłoszeniu, zużycie nie trafia do bufora - wynik zgłoszenia mówi o jego utracie.
    /// </summary>
    public sealed class RozliczenieFunkcji : IRozliczenieFunkcji
    {
        /// <summary>
        /// Najdłuższy klucz idempotencji, jaki przyjmuje SDK.
        /// </summary>
        public const int MaksDlugoscKluczaIdempotencji = 64;

        private readonly ILicenseClient _klient;
        /// <summary>
        /// Optional buffer: without it the backlog sum is zero and replay returns
        /// WynikRozliczeniaZaleglosci.Nic.
        /// </summary>
        private readonly IBuforZuzycia _bufor;
        private readonly ILogger _logger;

        public RozliczenieFunkcji(ILicenseClient klient, IBuforZuzycia? bufor = null, ILogger? logger = null)
        {
            _klient = klient ?? throw new ArgumentNullException(nameof(klient));
            _bufor = bufor;
            // Falls back to NullLogger, so logging calls need no null checks.
            _logger = logger ?? NullLogger.Instance;
        }

        /// <inheritdoc />
        public async Task<BudzetFunkcji?> BudzetFunkcjiAsync(string kodFunkcji, System.Threading.CancellationToken cancellationToken = default)
        {
            // A blank code returns null without contacting the server, the same answer as an
            // undetermined or unlimited feature.
            if (string.IsNullOrWhiteSpace(kodFunkcji))
            {
                return null;
            }

            var dostep = await _klient.SprawdzDostepDoFunkcjiAsync(kodFunkcji, cancellationToken).ConfigureAwait(false);
            // Null from the client means there is no access answer, so the result is null rather
            // than an empty budget.
            if (dostep is null)
            {
                return null;
            }

            // States that deny use become an explicit empty budget carrying the server message.
            // NieUstalono gives null, so callers can tell unknown from denied. Any other state
            // continues to the limit check.
            switch (dostep.Stan)
            {
                case StanDostepuDoFunkcji.FunkcjaNieobjetaLicencja:
                case StanDostepuDoFunkcji.FunkcjaWylaczona:
                case StanDostepuDoFunkcji.LicencjaNiewazna:
                case StanDostepuDoFunkcji.BrakLacznosci:
                case StanDostepuDoFunkcji.FunkcjaWygasla:
                    return BudzetFunkcji.Brak(kodFunkcji, dostep.Komunikat);
                case StanDostepuDoFunkcji.NieUstalono:
                    return null;
            }

            // A feature without a limit has no budget to report, so null is returned.
            if (!dostep.MaLimit)
            {
                return null;
            }

            // Gdy serwer uwzględnił już zaległości bufora, bierzemy jego liczby; inaczej domykamy
            // budżet o zaległości odczytane z bufora.
            int zaleglosci;
            int pozostalo;
            int zuzyto;
            // Example of the else branch: the server reports 100 left and 20 used, and the buffer
            // holds 5 unsent pieces. The result is 95 left, 25 used and a backlog of 5. A null
            // Pozostalo counts as zero, so with a backlog the remaining figure can drop below
            // zero.
            if (dostep.ZaleglosciBuforaUwzglednione)
            {
                zaleglosci = dostep.ZaleglosciBufora;
                pozostalo = dostep.Pozostalo ?? 0;
                zuzyto = dostep.Zuzyto;
            }
            else
            {
                zaleglosci = await ZaleglosciFunkcjiAsync(kodFunkcji, cancellationToken).ConfigureAwait(false);
                pozostalo = (dostep.Pozostalo ?? 0) - zaleglosci;
                zuzyto = dostep.Zuzyto + zaleglosci;
            }

            // A null Limit is reported as zero. Odmowa is null here because the refusal states
            // already returned earlier.
            return new BudzetFunkcji(kodFunkcji,
                pozostalo,
                dostep.Limit ?? 0,
                zuzyto,
                zaleglosci,
                odmowa: null,
                rozliczanieMiesieczne: dostep.RozliczanieMiesieczne,
                koniecOkresu: dostep.KoniecOkresu,
                jednostka: dostep.Jednostka,
                rodzajZuzycia: dostep.RodzajZuzycia,
                poczatekOkresu: dostep.PoczatekOkresu,
                pakietyPozostalo: dostep.PakietyPozostalo,
                pakietyNajblizszeWygasniecie: dostep.PakietyNajblizszeWygasniecie,
                pakietyRazem: dostep.PakietyRazem,
                pakietyWartoscGrosze: dostep.PakietyWartoscGrosze,
                pakietyPozostaloWartoscGrosze: dostep.PakietyPozostaloWartoscGrosze,
                pakietyWaluta: dostep.PakietyWaluta,
                dzialaZPakietu: dostep.DzialaZPakietu);
        }

        /// <inheritdoc />
        public async Task<WynikZuzycia> ZglosZuzycieAsync(
            string kodFunkcji,
            int ilosc,
            string? nip = null,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Invalid input is reported as Pominiete without any network call. A blank code
            // carries a null code and zero pieces.
            if (string.IsNullOrWhiteSpace(kodFunkcji))
            {
                return WynikZuzycia.Pominiete("puste oznaczenie funkcji", null, 0);
            }

            if (ilosc <= 0)
            {
                return WynikZuzycia.Pominiete("zero sztuk do rozliczenia", kodFunkcji, ilosc);
            }

            // Jedno zgłoszenie = jeden klucz idempotencji.
            string kluczIdempotencji = Guid.NewGuid().ToString("N");

            // Assigned only inside try. Each catch either rethrows or returns, so the variable is
            // definitely assigned afterwards.
            ConsumeFeatureResult odpowiedz;
            try
            {
                odpowiedz = await _klient
                    .ConsumeFeatureApiAsync(kodFunkcji, ilosc, nip, cancellationToken, kluczIdempotencji)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Anulowanie przekazujemy dalej - to nie utrata łączności.
                throw;
            }
            catch (Exception ex)
            {
                // Zużycie nie trafia do bufora; zostaje ślad w logu i wynik Utracone.
                _logger.LogWarning(
                    "Zuzycie funkcji {KodFunkcji} ({Ilosc}) NIE zostalo rozliczone - lacznosc padla po wykonaniu operacji, a polityka C1-14 nie odklada takich sztuk do bufora. Przyczyna: {Przyczyna}. Klucz idempotencji: {Klucz}",
                    kodFunkcji, ilosc, ex.Message, kluczIdempotencji);

                // The outcome keeps the requested quantity, so the caller knows exactly how many
                // pieces went unbilled.
                return WynikZuzycia.Utracone(
                    kodFunkcji,
                    ilosc,
                    "łączność padła po wykonaniu operacji (" + ex.Message + "); zużycia nie odkładamy do rozliczenia, a następna operacja tej funkcji będzie wstrzymana do odzyskania połączenia");
            }

            // Brak odpowiedzi serwera - zgłoszenie pomijamy.
            if (odpowiedz is null)
            {
                // Unlike an exception, a null answer yields Pominiete, not Utracone, and nothing
                // is counted.
                return WynikZuzycia.Pominiete("serwer licencji nie oddał odpowiedzi na zgłoszenie zużycia", kodFunkcji, ilosc);
            }

            if (odpowiedz.Success)
            {
                // Dopisanie do budżetu rusza wyłącznie po uznaniu serwera.
                await _klient.PodbijZuzycieWPamieciAsync(kodFunkcji, ilosc, cancellationToken).ConfigureAwait(false);

                // RemainingUsage is optional. With 7 remaining, the message reads "serwer przyjął
                // 3 oper., zostało 7"; without it, the message ends at "oper.".
                string pozostaloTekst = odpowiedz.RemainingUsage.HasValue
                    ? ", zostało " + odpowiedz.RemainingUsage.Value
                    : string.Empty;

                _logger.LogDebug("Zuzycie funkcji {KodFunkcji} przyjete przez serwer ({Ilosc})", kodFunkcji, ilosc);
                return WynikZuzycia.Zgloszone(
                    kodFunkcji,
                    ilosc,
                    "serwer przyjął " + ilosc + " oper." + pozostaloTekst,
                    odpowiedz.RemainingUsage);
            }

            // A non-success answer counts as a refusal only when a refusal flag or an error code
            // is present (see JestOdmowa).
            if (JestOdmowa(odpowiedz))
            {
                _logger.LogInformation(
                    "Serwer odmowil zuzycia funkcji {KodFunkcji}: {Kod}",
                    kodFunkcji, odpowiedz.ErrorCode ?? "bez kodu");

                // Reports the requested amount. A blank server message is replaced by a generic
                // reason.
                return WynikZuzycia.Odmowa(
                    kodFunkcji,
                    ilosc,
                    string.IsNullOrWhiteSpace(odpowiedz.Message)
                        ? "serwer odrzucił zużycie bez podania przyczyny"
                        : odpowiedz.Message,
                    PowodOdmowy(odpowiedz),
                    odpowiedz.ErrorCode,
                    odpowiedz.RemainingUsage);
            }

            // Odpowiedź bez powodu odmowy to nie dowód odmowy. Nie odkładamy nic do bufora i nie naliczamy
            // zużycia.
            return WynikZuzycia.Pominiete(
                string.IsNullOrWhiteSpace(odpowiedz.Message) ? "zgłoszenie zużycia nie doszło do skutku bez podania przyczyny" : odpowiedz.Message,
                kodFunkcji,
                ilosc);
        }

        /// <inheritdoc />
        public async Task<WynikZuzycia> ZglosZuzycieTokenowAsync(
            string kodFunkcji,
            ZuzycieTokenow tokeny,
            string? nip = null,
            string? kluczIdempotencji = null,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Key validation runs before the other argument checks. An empty or over-long key
            // therefore throws ArgumentException even when the feature code is blank or the tokens
            // are empty.
            var klucz = SprawdzKluczIdempotencji(kluczIdempotencji);

            if (string.IsNullOrWhiteSpace(kodFunkcji))
            {
                return WynikZuzycia.Pominiete("puste oznaczenie funkcji", null, 0);
            }

            if (tokeny is null)
            {
                return WynikZuzycia.Pominiete("brak tokenów do rozliczenia", kodFunkcji, 0);
            }

            if (tokeny.JestPuste)
            {
                return WynikZuzycia.Pominiete("zero tokenów do rozliczenia", kodFunkcji, 0);
            }

            // A caller-supplied key lets a retried turn reach the server as the same request.
            // Without one, a new key is generated for this call only.
            string kluczRozliczenia = klucz ?? Guid.NewGuid().ToString("N");

            ConsumeFeatureResult odpowiedz;
            try
            {
                odpowiedz = await _klient
                    .ConsumeFeatureTokensApiAsync(kodFunkcji, tokeny, nip, cancellationToken, kluczRozliczenia)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Patrz ZglosZuzycieAsync: anulowanie nie jest utratą łączności.
                throw;
            }
            catch (Exception ex)
            {
                // Symetrycznie do ZglosZuzycieAsync: tokeny nie trafiają do bufora, zostaje log i wynik Utracone.
                _logger.LogWarning(
                    "Zuzycie tokenow funkcji {KodFunkcji} ({Tokeny}) NIE zostalo rozliczone - lacznosc padla po wykonaniu tury, a polityka C1-14 nie odklada zuzycia do bufora. Przyczyna: {Przyczyna}. Klucz idempotencji: {Klucz}",
                    kodFunkcji, tokeny.ToString(), ex.Message, kluczRozliczenia);

                // Quantity is zero because the client does not know how many weighted tokens the
                // server would have charged.
                return WynikZuzycia.Utracone(
                    kodFunkcji,
                    0,
                    "łączność padła po wykonaniu tury (" + ex.Message + "); tokenów nie odkładamy do rozliczenia, a ich ilość ważona nie jest znana po stronie programu - następna operacja tej funkcji będzie wstrzymana do odzyskania połączenia");
            }

            if (odpowiedz is null)
            {
                // Token outcomes report zero pieces when nothing was charged, unlike the piece
                // path, which echoes the requested quantity.
                return WynikZuzycia.Pominiete("serwer licencji nie oddał odpowiedzi na zgłoszenie tokenów", kodFunkcji, 0);
            }

            if (odpowiedz.Success)
            {
                // Serwer bez rodzaju zużycia w odpowiedzi nie rozlicza tokenów i nalicza jedną sztukę.
                bool starySerwer = string.IsNullOrWhiteSpace(odpowiedz.UsageKind);
                // ChargedQuantity wins when present. Otherwise a blank UsageKind implies one piece
                // and a filled one implies zero. Example: a blank UsageKind with a null
                // ChargedQuantity gives 1; a set UsageKind with ChargedQuantity 1500 gives 1500.
                int naliczono = odpowiedz.ChargedQuantity ?? (starySerwer ? 1 : 0);

                if (starySerwer)
                {
                    _logger.LogWarning(
                        "Serwer licencji nie rozpoznal zgloszenia tokenow funkcji {KodFunkcji} (brak usageKind w odpowiedzi - wersja sprzed G1). Naliczyl jedna sztuke zamiast tokenow: {Tokeny}",
                        kodFunkcji, tokeny.ToString());
                }

                // When nothing was charged, the in-memory bump is skipped and local usage stays
                // untouched.
                if (naliczono > 0)
                {
                    await _klient.PodbijZuzycieWPamieciAsync(kodFunkcji, naliczono, cancellationToken).ConfigureAwait(false);
                }

                string pozostaloTekst = odpowiedz.RemainingUsage.HasValue
                    ? ", zostało " + odpowiedz.RemainingUsage.Value
                    : string.Empty;

                // The unit text falls back to "tokenów ważonych" when the server gives no
                // UsageUnit.
                string komunikat = starySerwer
                    ? "serwer przyjął zgłoszenie, ale nie rozlicza tokenów (wersja sprzed G1) - naliczył " + naliczono + " szt." + pozostaloTekst
                    : "serwer przyjął " + naliczono + " "
                        + (string.IsNullOrWhiteSpace(odpowiedz.UsageUnit) ? "tokenów ważonych" : odpowiedz.UsageUnit)
                        + pozostaloTekst;

                _logger.LogDebug("Zuzycie tokenow funkcji {KodFunkcji} przyjete przez serwer ({Naliczono})", kodFunkcji, naliczono);
                return WynikZuzycia.Zgloszone(
                    kodFunkcji,
                    naliczono,
                    komunikat,
                    odpowiedz.RemainingUsage);
            }

            if (JestOdmowa(odpowiedz))
            {
                _logger.LogWarning(
                    "Serwer odmowil zuzycia tokenow funkcji {KodFunkcji}: {Kod}. Tokeny: {Tokeny}",
                    kodFunkcji, odpowiedz.ErrorCode ?? "bez kodu", tokeny.ToString());

                // Zero quantity, as in the other token outcomes. The tokens are logged above so
                // the refused turn can be traced.
                return WynikZuzycia.Odmowa(
                    kodFunkcji,
                    0,
                    string.IsNullOrWhiteSpace(odpowiedz.Message)
                        ? "serwer odrzucił zużycie bez podania przyczyny"
                        : odpowiedz.Message,
                    PowodOdmowy(odpowiedz),
                    odpowiedz.ErrorCode,
                    odpowiedz.RemainingUsage);
            }

            return WynikZuzycia.Pominiete(
                string.IsNullOrWhiteSpace(odpowiedz.Message) ? "zgłoszenie tokenów nie doszło do skutku bez podania przyczyny" : odpowiedz.Message,
                kodFunkcji,
                0);
        }

    /// <inheritdoc />
    public async Task<int> RozliczZaleglosciAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        // Only the accepted count is returned; the refused and unsent counts are dropped.
        return (await RozliczZaleglosciSzczegolowoAsync(cancellationToken).ConfigureAwait(false)).Przyjete;
    }

    /// <inheritdoc />
    public async Task<WynikRozliczeniaZaleglosci> RozliczZaleglosciSzczegolowoAsync(
        System.Threading.CancellationToken cancellationToken = default)
    {
        // With no buffer or an empty one, the result is Nic and neither the licence lookup nor the
        // cache refresh runs.
        if (_bufor is null)
        {
            return WynikRozliczeniaZaleglosci.Nic;
        }

        var zaleglosci = await _bufor.NiewyslaneAsync(cancellationToken).ConfigureAwait(false);
        if (zaleglosci.Count == 0)
        {
            return WynikRozliczeniaZaleglosci.Nic;
        }

        // All three counters sum pieces (Ilosc), not entries.
        int rozliczone = 0;
        int odrzucone = 0;
        int niewyslane = 0;

        // Bieżąca licencja z pamięci podręcznej, bez łączności.
        string? kluczBiezacy = await KluczLicencjiAsync(cancellationToken).ConfigureAwait(false);
        // Both lookups read the cached licence separately and swallow non-cancellation errors.
        // They then yield a null key and a zero id, which NalezyDoLicencji treats as unknown.
        int idKlientaBiezacy = await IdKlientaAsync(cancellationToken).ConfigureAwait(false);

        foreach (var pozycja in zaleglosci)
        {
            // Checked per entry, so cancellation stops between requests. Entries already marked
            // stay marked.
            cancellationToken.ThrowIfCancellationRequested();

            // Pozycji z innej licencji nie wysyłamy - domykamy ją bez naliczania.
            if (!NalezyDoLicencji(pozycja, kluczBiezacy, idKlientaBiezacy))
            {
                _logger.LogWarning(
                    "Pozycja bufora {Id} ({Kod}, {Ilosc}) powstala na innej licencji niz biezaca - domykam bez wysylania, zeby nie naliczyc jej na cudza pule",
                    pozycja.Id, pozycja.KodFunkcji, pozycja.Ilosc);

                // Foreign entries are marked settled as not accepted. They leave the backlog
                // without reaching the server and count as unsent.
                await _bufor.OznaczRozliczoneAsync(
                    pozycja.Id,
                    przyjete: false,
                    odpowiedz: "pozycja powstala na innej licencji - nie wyslano",
                    cancellationToken).ConfigureAwait(false);

                niewyslane += pozycja.Ilosc;
                continue;
            }

            // Bez klucza licencji i numeru klienta przynależności nie da się potwierdzić - pozycja idzie
            // na bieżącą licencję z ostrzeżeniem w logu.
            if (!PrzynaleznoscPotwierdzona(pozycja, kluczBiezacy, idKlientaBiezacy))
            {
                _logger.LogWarning(
                    "Pozycja bufora {Id} ({Kod}, {Ilosc}) idzie na biezaca licencje BEZ potwierdzenia przypisania - brak klucza licencji i numeru klienta",
                    pozycja.Id, pozycja.KodFunkcji, pozycja.Ilosc);
            }

            try
            {
                // Ten sam klucz idempotencji i NIP co przy pierwszej próbie, żeby serwer nie policzył
                // pozycji dwa razy.
                var odpowiedz = await _klient
                    .ConsumeFeatureApiAsync(pozycja.KodFunkcji, pozycja.Ilosc, pozycja.Nip, cancellationToken, pozycja.KluczIdempotencji)
                    .ConfigureAwait(false);

                // A null answer counts as not accepted and is closed like a refusal.
                bool przyjete = odpowiedz?.Success == true;
                // Each entry is marked before the counters change, so it stays closed even if a
                // later entry fails.
                await _bufor.OznaczRozliczoneAsync(pozycja.Id, przyjete, odpowiedz?.Message, cancellationToken).ConfigureAwait(false);

                if (przyjete)
                {
                    rozliczone += pozycja.Ilosc;
                }
                else
                {
                    // Odmowa serwera domyka pozycję - ponowienie nic by nie dało.
                    odrzucone += pozycja.Ilosc;
                    _logger.LogWarning(
                        "Serwer odrzucil zalegle zuzycie {Kod} ({Ilosc}) z bufora: {Powod}",
                        pozycja.KodFunkcji, pozycja.Ilosc,
                        !string.IsNullOrWhiteSpace(odpowiedz?.Message) ? odpowiedz.Message : odpowiedz?.ErrorCode ?? "bez podania przyczyny");
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Bufor zuzycia nadal nie idzie na serwer: {Blad}", ex.Message);
                // A transport failure ends the pass early with partial counts and skips the cache
                // refresh. The failing entry is not marked.
                return new WynikRozliczeniaZaleglosci(rozliczone, odrzucone, niewyslane);
            }
        }

        // Runs only when the loop finished without a transport error. Its failures are only logged
        // and do not change the counts.
        await OdswiezCacheAsync(cancellationToken).ConfigureAwait(false);
        return new WynikRozliczeniaZaleglosci(rozliczone, odrzucone, niewyslane);
    }

    /// <inheritdoc />
    public Task<int> ZaleglosciFunkcjiAsync(string kodFunkcji, System.Threading.CancellationToken cancellationToken = default)
    {
        // Zero for no buffer or a blank code, which leaves the server numbers in
        // BudzetFunkcjiAsync unchanged.
        if (_bufor is null || string.IsNullOrWhiteSpace(kodFunkcji))
        {
            return Task.FromResult(0);
        }

        return _bufor.SumaNiewyslanychAsync(kodFunkcji, cancellationToken);
    }

    /// <summary>
    /// Klucz bieżącej licencji z pamięci podręcznej albo null.
    /// </summary>
    private async Task<string?> KluczLicencjiAsync(System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            var licencja = await _klient.GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            // Blank keys become null, so callers need only one test.
            return string.IsNullOrWhiteSpace(licencja?.LicenseKey) ? null : licencja.LicenseKey;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogDebug("Nie udalo sie ustalic klucza biezacej licencji: {Blad}", ex.Message);
            return null;
        }
    }

    private async Task<int> IdKlientaAsync(System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            var licencja = await _klient.GetCachedLicenseAsync(cancellationToken).ConfigureAwait(false);
            // Zero means unknown. NalezyDoLicencji and PrzynaleznoscPotwierdzona treat ids of zero
            // or less as missing.
            return licencja?.CustomerId ?? 0;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogDebug("Nie udalo sie ustalic numeru klienta: {Blad}", ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Czy pozycja należy do bieżącej licencji: po kluczu licencji, a bez niego po numerze klienta.
    /// </summary>
    private static bool NalezyDoLicencji(PozycjaBuforaZuzycia pozycja, string? kluczBiezacy, int idKlientaBiezacy)
    {
        // The ordinal key comparison decides whenever both keys exist, even if the customer ids
        // would agree. Example: entry key A and current key B give false regardless of ids.
        if (!string.IsNullOrWhiteSpace(pozycja.KluczLicencji) && !string.IsNullOrWhiteSpace(kluczBiezacy))
        {
            return string.Equals(pozycja.KluczLicencji, kluczBiezacy, StringComparison.Ordinal);
        }

        // Brak klucza - rozstrzyga numer klienta; bez niego pozycję uznajemy za bieżącą.
        if (pozycja.IdKlienta <= 0 || idKlientaBiezacy <= 0)
        {
            // Unknown ownership counts as current, so entries without a usable key and id are
            // sent. PrzynaleznoscPotwierdzona then makes the caller log a warning for them.
            return true;
        }

        return pozycja.IdKlienta == idKlientaBiezacy;
    }

    /// <summary>
    /// Czy przynależność pozycji da się potwierdzić kluczem licencji albo numerem klienta.
    /// </summary>
    private static bool PrzynaleznoscPotwierdzona(PozycjaBuforaZuzycia pozycja, string? kluczBiezacy, int idKlientaBiezacy)
    {
        if (!string.IsNullOrWhiteSpace(pozycja.KluczLicencji) && !string.IsNullOrWhiteSpace(kluczBiezacy))
        {
            return true;
        }

        // True exactly when NalezyDoLicencji decided by key or by id rather than by its default.
        return pozycja.IdKlienta > 0 && idKlientaBiezacy > 0;
    }

    /// <summary>
    /// Przycina klucz idempotencji podany przez wywołującego. Pusty albo za długi odrzuca;
    /// null oznacza, że klucz nada SDK.
    /// </summary>
    private static string? SprawdzKluczIdempotencji(string? klucz)
    {
        // Null passes through, so the caller gets a generated key. Only a supplied key is
        // validated.
        if (klucz is null)
        {
            return null;
        }

        // Whitespace is trimmed before the length check, so a 66-character key with one space at
        // each end passes as 64 characters.
        var przycięty = klucz.Trim();
        if (przycięty.Length == 0)
        {
            throw new ArgumentException(
                "Klucz idempotencji nie może być pusty - podaj klucz tury albo null, żeby nadało go SDK.",
                "kluczIdempotencji");
        }

        if (przycięty.Length > MaksDlugoscKluczaIdempotencji)
        {
            throw new ArgumentException(
                "Klucz idempotencji ma " + przycięty.Length + " znaków, serwer przechowuje najwyżej " + MaksDlugoscKluczaIdempotencji + ".",
                "kluczIdempotencji");
        }

        return przycięty;
    }

    /// <summary>
    /// Czy odpowiedź serwera to odmowa: flaga odmowy albo kod błędu.
    /// </summary>
    private static bool JestOdmowa(ConsumeFeatureResult odpowiedz)
    {
        // Any flag or a non-blank ErrorCode counts. A failed answer with neither is treated as
        // skipped, not refused.
        return odpowiedz.IsLimitExceeded
            || odpowiedz.PozaOkresemWaznosci
            || odpowiedz.NipNieprzypisany
            || odpowiedz.ModulPoTerminie
            || !string.IsNullOrWhiteSpace(odpowiedz.ErrorCode);
    }

    /// <summary>
    /// Tłumaczy odmowę serwera na powód: najpierw po flagach, potem po kodzie błędu.
    /// </summary>
    private static PowodOdmowyZuzycia PowodOdmowy(ConsumeFeatureResult odpowiedz)
    {
        // Flags take precedence over ErrorCode, in the order limit, NIP, module term, validity. An
        // answer with both IsLimitExceeded and PozaOkresemWaznosci therefore maps to
        // LimitWyczerpany.
        if (odpowiedz.IsLimitExceeded)
        {
            return PowodOdmowyZuzycia.LimitWyczerpany;
        }

        if (odpowiedz.NipNieprzypisany)
        {
            return PowodOdmowyZuzycia.NipNieprzypisany;
        }

        if (odpowiedz.ModulPoTerminie)
        {
            return PowodOdmowyZuzycia.ModulPoTerminie;
        }

        if (odpowiedz.PozaOkresemWaznosci)
        {
            return PowodOdmowyZuzycia.LicencjaNiewazna;
        }

        // Unknown or null codes map to Inny.
        return odpowiedz.ErrorCode switch
        {
            "USAGE_LIMIT_REACHED" => PowodOdmowyZuzycia.LimitWyczerpany,
            "NIP_NOT_ASSIGNED" => PowodOdmowyZuzycia.NipNieprzypisany,
            "FEATURE_EXPIRED" => PowodOdmowyZuzycia.ModulPoTerminie,
            "LICENSE_EXPIRED" or "LICENSE_SUSPENDED" or "LICENSE_NOT_YET_VALID" => PowodOdmowyZuzycia.LicencjaNiewazna,
            _ => PowodOdmowyZuzycia.Inny
        };
    }

    /// <summary>
    /// Odświeża pamięć podręczną licencji po rozliczeniu zaległości; błąd tylko loguje.
    /// </summary>
    private async Task OdswiezCacheAsync(System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            // Cancellation still propagates; any other failure leaves the already computed counts
            // unaffected.
            await _klient.SyncOfflineDataAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogDebug("Nie udalo sie odswiezyc cache licencji po rozliczeniu: {Blad}", ex.Message);
        }
    }
}
}
