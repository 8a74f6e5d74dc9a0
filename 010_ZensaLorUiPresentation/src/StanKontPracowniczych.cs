/*
 * Holds the state of a panel that manages a company's employee accounts and the company licences
 * they can use, and publishes changes to bindings through notifications. WczytajAsync runs from
 * the Wczytaj command or after each successful operation. It fetches the account list and the
 * licence list, maps them into rows, then raises notifications and the Wczytano event. Query
 * methods read those snapshots to count seats, name licences and group seats by computer. Each
 * operation gets a token, calls the account or device service and reloads on success, while a
 * counter keeps Trwa true during the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation;

public sealed class StanKontPracowniczych : ObiektObserwowalny, IDisposable
{
    /// <summary>
    /// Source of the token, the account service, the licence service, the optional device service,
    /// this computer's name and its fingerprint; every remote call goes through it.
    /// </summary>
    private readonly UslugiKontaFirmy _uslugi;
    /// <summary>
    /// Injectable clock, used only for the default expiry of a renewed invitation; it falls back to
    /// DateTime.UtcNow.
    /// </summary>
    private readonly Func<DateTime> _teraz;
    /// <summary>
    /// Used and allowed account counts, copied from the account list on each successful load.
    /// </summary>
    private int _uzyte;
    private int _limit;
    private bool _wczytano;
    private string? _bladWczytania;
    /// <summary>
    /// Number of account operations currently running; only LicznikOperacji changes it, so Trwa
    /// stays true until the last one ends.
    /// </summary>
    private int _operacje;
    /// <summary>
    /// Both lists are replaced as a whole by WczytajAsync and never changed in place, so a reader
    /// keeps a consistent snapshot even while a reload runs.
    /// </summary>
    private IReadOnlyList<WierszPracownika> _pracownicy = [];
    private IReadOnlyList<LicencjaFirmy> _licencje = [];

    public StanKontPracowniczych(UslugiKontaFirmy uslugi, Func<DateTime>? teraz = null)
    {
        _uslugi = uslugi ?? throw new ArgumentNullException(nameof(uslugi));
        _teraz = teraz ?? (() => DateTime.UtcNow);
        // The command wraps the same private load that operations call after success; re-raising
        // Trwa on its running-state change lets one flag cover both loading and operations.
        Wczytaj = new Polecenie(WczytajAsync);
        Wczytaj.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
    }

    public Polecenie Wczytaj { get; }

    public event EventHandler? Wczytano;

    /// <summary>Trwa jakakolwiek praca panelu: wczytywanie albo operacja na koncie.</summary>
    public bool Trwa => Wczytaj.Trwa || _operacje > 0;

    public bool CzyWczytano
    {
        get => _wczytano;
        private set => Ustaw(ref _wczytano, value);
    }

    /// <summary>Dlaczego nie udało się wczytać.</summary>
    public string? BladWczytania
    {
        get => _bladWczytania;
        private set => Ustaw(ref _bladWczytania, value);
    }

    /// <summary>
    /// Uzyte and Limit have no setters; WczytajAsync raises their notifications by hand after it
    /// updates the fields.
    /// </summary>
    public int Uzyte => _uzyte;

    public int Limit => _limit;

    /// <summary>
    /// Before the first successful load this is false whatever the counts are; after it, a limit of
    /// 0 already counts as used up, even with 0 accounts.
    /// </summary>
    public bool LimitWykorzystany => CzyWczytano && _uzyte >= _limit;

    /// <summary>
    /// Fraction of the limit in use, clamped to 0..1 for a progress bar: 3 used of 4 gives 0.75 and
    /// 5 of 4 gives 1. With a limit of 0 it is 1 if anything is used, otherwise 0.
    /// </summary>
    public double UdzialLimitu
    {
        get
        {
            if (_limit > 0)
            {
                return Math.Min(1, (double)_uzyte / _limit);
            }

            return _uzyte > 0 ? 1 : 0;
        }
    }

    public string Licznik => ZdaniaKontPracowniczych.Licznik(_uzyte, _limit);

    public string OpisLimitu => ZdaniaKontPracowniczych.OpisLimitu(_licencje);

    /// <summary>
    /// True only after a successful load with no error and no rows, so an empty list is not shown
    /// while loading or after a failed load.
    /// </summary>
    public bool Pusto => CzyWczytano && BladWczytania == null && _pracownicy.Count == 0;

    public IReadOnlyList<WierszPracownika> Pracownicy => _pracownicy;

    public IReadOnlyList<LicencjaFirmy> Licencje => _licencje;

    /// <summary>Licencje, które dziś jeszcze cokolwiek dają.</summary>
    public IReadOnlyList<LicencjaFirmy> CzynneLicencje
    {
        get
        {
            // A new list is built on each read, so callers may keep it, but each read rescans all
            // licences.
            var czynne = new List<LicencjaFirmy>();
            foreach (var licencja in _licencje)
            {
                if (licencja.Czynna)
                {
                    czynne.Add(licencja);
                }
            }

            return czynne;
        }
    }

    /// <summary>Kiedy wygaśnie nowy link — siedem dni od teraz.</summary>
    public DateTime TerminNowegoLinku => _teraz().AddDays(7);

    public string NazwaKomputera => _uslugi.NazwaKomputera;

    /// <summary>Czy ten panel umie zwolnić stanowisko.</summary>
    public bool MoznaZwalniac => _uslugi.Urzadzenia != null;

    /// <summary>
    /// Linear search over the current snapshot; it returns the first row with the id, or null when
    /// the id is unknown or nothing is loaded yet.
    /// </summary>
    public WierszPracownika? Pracownik(int id)
    {
        foreach (var pracownik in _pracownicy)
        {
            if (pracownik.Id == id)
            {
                return pracownik;
            }
        }

        return null;
    }

    public LicencjaFirmy? Licencja(int id)
    {
        foreach (var licencja in _licencje)
        {
            if (licencja.Id == id)
            {
                return licencja;
            }
        }

        return null;
    }

    /// <summary>
    /// Blank or null keys give null at once. Otherwise the first company licence whose key matches,
    /// ignoring case, is returned.
    /// </summary>
    public LicencjaFirmy? LicencjaPoKluczu(string? klucz)
    {
        if (string.IsNullOrWhiteSpace(klucz))
        {
            return null;
        }

        foreach (var licencja in _licencje)
        {
            if (string.Equals(licencja.Klucz, klucz, StringComparison.OrdinalIgnoreCase))
            {
                return licencja;
            }
        }

        return null;
    }

    /// <summary>Licencję pokazujemy, nawet gdy nie ma jej na liście licencji firmy.</summary>
    public string NazwaLicencji(int id)
    {
        // Falls back in order: the company licence name, then the first nonblank product name on
        // any employee's licence entry, then a generic label built from the id.
        var firmowa = Licencja(id);
        if (firmowa != null)
        {
            return firmowa.Nazwa;
        }

        foreach (var pracownik in _pracownicy)
        {
            foreach (var licencja in pracownik.Konto.Licencje)
            {
                if (licencja.IdLicencji == id && !string.IsNullOrWhiteSpace(licencja.NazwaProduktu))
                {
                    return licencja.NazwaProduktu!;
                }
            }
        }

        return $"Licencja {id}";
    }

    /// <summary>
    /// Counts accounts with access to the licence, whether or not they hold a seat.
    /// StanowiskaPracownikow counts only those that also have a seat on it.
    /// </summary>
    public int OsobZDostepem(int idLicencji)
    {
        var liczba = 0;
        foreach (var pracownik in _pracownicy)
        {
            if (pracownik.MaDostep(idLicencji))
            {
                liczba++;
            }
        }

        return liczba;
    }

    public int StanowiskaPracownikow(int idLicencji)
    {
        var liczba = 0;
        foreach (var pracownik in _pracownicy)
        {
            if (pracownik.StanowiskoNa(idLicencji) != null)
            {
                liczba++;
            }
        }

        return liczba;
    }

    /// <summary>Reszta wykorzystania to właściciel — jego stanowisko nie jest wpisane nigdzie indziej.</summary>
    public int StanowiskaWlasciciela(int idLicencji)
    {
        // Unknown licences give 0. Otherwise every occupied seat not held by an employee belongs
        // to the owner, for example 5 occupied minus 2 employee seats gives 3. The result is
        // clamped at 0 when the licence data and the account data disagree.
        var licencja = Licencja(idLicencji);
        if (licencja == null)
        {
            return 0;
        }

        return Math.Max(0, licencja.Zajete - StanowiskaPracownikow(idLicencji));
    }

    public IReadOnlyList<LicencjaFirmy> LicencjeBezDostepu(int idKonta)
    {
        // An unknown account has no access to anything, so it gets every active licence.
        var pracownik = Pracownik(idKonta);
        var wolne = new List<LicencjaFirmy>();
        foreach (var licencja in CzynneLicencje)
        {
            if (pracownik == null || !pracownik.MaDostep(licencja.Id))
            {
                wolne.Add(licencja);
            }
        }

        return wolne;
    }

    public IReadOnlyList<WierszPracownika> KontaZDostepem(int idLicencji)
    {
        var konta = new List<WierszPracownika>();
        foreach (var pracownik in _pracownicy)
        {
            if (pracownik.MaDostep(idLicencji))
            {
                konta.Add(pracownik);
            }
        }

        return konta;
    }

    /// <summary>
    /// Komputery licencji pogrupowane razem ze stanowiskami, które na nich są.
    /// </summary>
    public IReadOnlyList<KomputerLicencji> Komputery(int idLicencji, bool wlascicielTutaj, string? nazwaWlasciciela = null)
    {
        // Seats on this computer, other computers keyed by name ignoring case, and the first-seen
        // order of those names, so the groups appear in a stable order.
        var wlasny = new List<MiejsceNaKomputerze>();
        var koledze = new Dictionary<string, List<MiejsceNaKomputerze>>(StringComparer.OrdinalIgnoreCase);
        var kolejnosc = new List<string>();
        var licencja = Licencja(idLicencji);
        var tenWlascicielTutaj = string.IsNullOrWhiteSpace(nazwaWlasciciela)
            ? "Ty"
            : $"Ty ({nazwaWlasciciela!.Trim()})";

        // Pending releases with no account id are the owner's own seats.
        var swoje = new List<CzekajaceZwolnienie>();
        foreach (var oczekiwanie in licencja?.CzekajaceZwolnienia ?? [])
        {
            if (oczekiwanie.IdKonta == null)
            {
                swoje.Add(oczekiwanie);
            }
        }

        // Among them, the one whose trimmed computer name matches this computer, ignoring case, is
        // the owner's seat here.
        var wlasnyOczekuje = swoje.Find(p => string.Equals(p.Komputer.Trim(), NazwaKomputera, StringComparison.OrdinalIgnoreCase));

        // The owner row appears when the caller says the owner is active here or a release for it
        // is pending. It can be released only when the panel can release seats and nothing is
        // already pending.
        if (wlascicielTutaj || wlasnyOczekuje != null)
        {
            wlasny.Add(new MiejsceNaKomputerze(
                tenWlascicielTutaj,
                wlasnyOczekuje == null
                    ? "Stanowisko konta firmy, aktywowane kluczem"
                    : "Stanowisko konta firmy, aktywowane kluczem. " + ZdaniaKontPracowniczych.CzekaOd(wlasnyOczekuje.Zgloszone),
                null,
                MoznaZwalniac && wlasnyOczekuje == null,
                wlasnyOczekuje != null,
                wlasnyOczekuje == null ? null : ZdaniaKontPracowniczych.PowodCzekania(wlasnyOczekuje.Zgloszone)));
        }

        // The owner's other pending releases are grouped by computer; a blank name gets a generic
        // label. They are never releasable here because a release is already under way.
        foreach (var oczekiwanie in swoje)
        {
            if (oczekiwanie == wlasnyOczekuje)
            {
                continue;
            }

            var komputer = string.IsNullOrWhiteSpace(oczekiwanie.Komputer) ? "komputer bez nazwy" : oczekiwanie.Komputer.Trim();
            if (!koledze.TryGetValue(komputer, out var miejsca))
            {
                miejsca = new List<MiejsceNaKomputerze>();
                koledze[komputer] = miejsca;
                kolejnosc.Add(komputer);
            }

            miejsca.Add(new MiejsceNaKomputerze(
                "Stanowisko konta firmy",
                ZdaniaKontPracowniczych.CzekaOd(oczekiwanie.Zgloszone),
                null,
                false,
                true,
                ZdaniaKontPracowniczych.PowodCzekania(oczekiwanie.Zgloszone)));
        }

        // Employee seats on this computer join the owner's group and can be released unless they
        // are waiting. Seats on other computers are grouped by name and never releasable, with an
        // explanation when there is no waiting reason.
        foreach (var pracownik in _pracownicy)
        {
            var stanowisko = pracownik.StanowiskoNa(idLicencji);
            if (stanowisko == null)
            {
                continue;
            }

            var opis = ZdaniaKontPracowniczych.OpisStanowiskaPracownika(stanowisko);
            var powod = stanowisko.CzekaNaPridefen ? ZdaniaKontPracowniczych.PowodCzekania(stanowisko.CzekaOd) : null;

            if (stanowisko.TenKomputer)
            {
                wlasny.Add(new MiejsceNaKomputerze(pracownik.Nazwa, opis, pracownik.Id, MoznaZwalniac && !stanowisko.CzekaNaPridefen, stanowisko.CzekaNaPridefen, powod));
                continue;
            }

            if (!koledze.TryGetValue(stanowisko.Komputer, out var miejsca))
            {
                miejsca = new List<MiejsceNaKomputerze>();
                koledze[stanowisko.Komputer] = miejsca;
                kolejnosc.Add(stanowisko.Komputer);
            }

            miejsca.Add(new MiejsceNaKomputerze(pracownik.Nazwa, opis, pracownik.Id, false, stanowisko.CzekaNaPridefen,
                powod ?? "Panel zwalnia stanowiska tylko na tym komputerze. Stanowisko pracownika na innym komputerze zwolnisz odpięciem programu w „Konta z dostępem”."));
        }

        // This computer comes first when it has any seat, then the other computers in the order
        // they were first met.
        var widok = new List<KomputerLicencji>();
        if (wlasny.Count > 0)
        {
            widok.Add(new KomputerLicencji(NazwaKomputera, true, ZdaniaKontPracowniczych.OpisKomputera(wlasny.Count), wlasny));
        }

        foreach (var komputer in kolejnosc)
        {
            var miejsca = koledze[komputer];
            widok.Add(new KomputerLicencji(komputer, false, ZdaniaKontPracowniczych.OpisKomputera(miejsca.Count), miejsca));
        }

        // The owner's seats not shown above are only known as a number. Example: 6 occupied with 2
        // employee seats leaves 4 for the owner. Subtract 1 for the row here and 1 for the second
        // pending release elsewhere, which gives 2 in the "other computers" group.
        var wlasneStanowisko = wlascicielTutaj || wlasnyOczekuje != null ? 1 : 0;
        var poza = StanowiskaWlasciciela(idLicencji) - wlasneStanowisko - (swoje.Count - (wlasnyOczekuje != null ? 1 : 0));
        if (poza > 0)
        {
            widok.Add(new KomputerLicencji(
                "Inne komputery",
                false,
                ZdaniaKontPracowniczych.Stanowiska(poza),
                [new MiejsceNaKomputerze(
                    ZdaniaKontPracowniczych.StanowiskaKontaFirmy(poza),
                    "Panel zna tylko liczbę tych stanowisk. Zwolnisz je z programu na tamtym komputerze albo przez obsługę Pridefen.",
                    null,
                    moznaZwolnic: false,
                    czekaNaPridefen: false,
                    "Panel zna tylko liczbę tych stanowisk. Zwolnisz je z programu na tamtym komputerze albo przez obsługę Pridefen.")]));
        }

        return widok;
    }

    public async Task<WynikOperacjiKonta<KontoPracownicze>> ZaprosAsync(NoweKontoPracownicze dane, CancellationToken anulowanie = default)
    {
        // The counter is held for the whole method, including the reload, and is released on every
        // exit, exceptions included.
        using var trwa = Operacja();
        var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true);
        // A missing token is sent as an empty string, and the service decides what that means. The
        // list is reloaded only on success, and the raw account result is returned to the caller.
        var wynik = await _uslugi.Konta.DodajAsync(token ?? "", dane, anulowanie).ConfigureAwait(true);
        if (wynik.Udalo)
        {
            await WczytajAsync(anulowanie).ConfigureAwait(true);
        }

        return wynik;
    }

    public Task<WynikOperacjiPanelu> PonowZaproszenieAsync(int idKonta, CancellationToken anulowanie = default)
    {
        return WykonajAsync(
            async (token, c) => await _uslugi.Konta.PonowZaproszenieAsync(token, idKonta, c).ConfigureAwait(true),
            wynik => ZdaniaKontPracowniczych.ZaproszeniePonowione(wynik.Dane ?? TerminNowegoLinku),
            anulowanie);
    }

    public Task<WynikOperacjiPanelu> WstrzymajDostepAsync(int idKonta, CancellationToken anulowanie = default)
    {
        // The row is captured before the call so that the message still names the person as they
        // were, whatever the reload later changes.
        var pracownik = Pracownik(idKonta);
        return WykonajAsync(
            async (token, c) => await _uslugi.Konta.WstrzymajDostepAsync(token, idKonta, c).ConfigureAwait(true),
            _ => pracownik == null ? "Dostęp wstrzymany." : ZdaniaKontPracowniczych.PoWstrzymaniu(pracownik),
            anulowanie);
    }

    public Task<WynikOperacjiPanelu> PrzywrocDostepAsync(int idKonta, CancellationToken anulowanie = default)
    {
        var pracownik = Pracownik(idKonta);
        return WykonajAsync(
            async (token, c) => await _uslugi.Konta.PrzywrocDostepAsync(token, idKonta, c).ConfigureAwait(true),
            _ => pracownik == null ? "Dostęp przywrócony." : ZdaniaKontPracowniczych.PoPrzywroceniu(pracownik),
            anulowanie);
    }

    public Task<WynikOperacjiPanelu> UsunAsync(int idKonta, CancellationToken anulowanie = default)
    {
        // The service result data is passed to the message, so it can describe what losing access
        // caused.
        return WykonajAsync(
            async (token, c) => await _uslugi.Konta.UsunAsync(token, idKonta, c).ConfigureAwait(true),
            wynik => ZdaniaKontPracowniczych.PoOdebraniuDostepu("Konto usunięte.", wynik.Dane),
            anulowanie);
    }

    public Task<WynikOperacjiPanelu> OdepnijAsync(int idKonta, int idLicencji, CancellationToken anulowanie = default)
    {
        return WykonajAsync(
            async (token, c) => await _uslugi.Konta.OdepnijLicencjeAsync(token, idKonta, idLicencji, c).ConfigureAwait(true),
            wynik => ZdaniaKontPracowniczych.PoOdebraniuDostepu("Program odpięty.", wynik.Dane),
            anulowanie);
    }

    public async Task<WynikOperacjiPanelu> PrzypiszAsync(int idKonta, IReadOnlyList<int> licencje, CancellationToken anulowanie = default)
    {
        // The row is looked up before any change. An empty or null selection is refused before the
        // counter starts, so Trwa never flickers for it.
        var pracownik = Pracownik(idKonta);
        if (licencje == null || licencje.Count == 0)
        {
            return WynikOperacjiPanelu.Odmowa("Zaznacz co najmniej jeden program.");
        }

        using var trwa = Operacja();
        var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true) ?? "";
        var dodane = new List<string>();
        try
        {
            // Licences are assigned one at a time in the given order. The first failure stops the
            // loop and returns that failure, and the assignments already made stay in place.
            foreach (var idLicencji in licencje)
            {
                var wynik = await _uslugi.Konta.PrzypiszLicencjeAsync(token, idKonta, idLicencji, anulowanie).ConfigureAwait(true);
                if (!wynik.Udalo)
                {
                    return WynikOperacjiPanelu.Z(wynik);
                }

                // The name is resolved now, from the state before the reload.
                dodane.Add(NazwaLicencji(idLicencji));
            }
        }
        finally
        {
            // The finally block reloads whenever at least one assignment went through, even after
            // a failure or an exception, so the panel shows the partly applied result.
            if (dodane.Count > 0)
            {
                await WczytajAsync(anulowanie).ConfigureAwait(true);
            }
        }

        return WynikOperacjiPanelu.Powodzenie(pracownik == null
            ? $"Dodano: {ZdaniaKontPracowniczych.Wyliczenie(dodane)}."
            : ZdaniaKontPracowniczych.PoDodaniuProgramow(pracownik, dodane));
    }

    /// <summary>
    /// Makes the set of accounts with access to one licence equal the selection; a null selection
    /// means nobody keeps access.
    /// </summary>
    public async Task<WynikOperacjiPanelu> ZapiszDostepAsync(int idLicencji, IReadOnlyCollection<int>? zaznaczeni, CancellationToken anulowanie = default)
    {
        var docelowi = new HashSet<int>(zaznaczeni ?? []);
        var dodani = new List<string>();
        var odebrani = new List<string>();
        var odebranoZNapisem = 0;
        using var trwa = Operacja();
        var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true) ?? "";
        var blad = (WynikOperacjiPanelu?)null;
        try
        {
            // Only accounts whose access differs from the selection are touched. Example: with
            // access {1,2} and selection {2,3}, account 3 is assigned and account 1 is unpinned.
            // The first failure ends the loop and becomes the result.
            foreach (var pracownik in _pracownicy)
            {
                var ma = pracownik.MaDostep(idLicencji);
                var chce = docelowi.Contains(pracownik.Id);
                if (ma == chce)
                {
                    continue;
                }

                if (chce)
                {
                    var wynik = await _uslugi.Konta.PrzypiszLicencjeAsync(token, pracownik.Id, idLicencji, anulowanie).ConfigureAwait(true);
                    if (!wynik.Udalo)
                    {
                        blad = WynikOperacjiPanelu.Z(wynik);
                        break;
                    }

                    dodani.Add(pracownik.Nazwa);
                    continue;
                }

                var odebranie = await _uslugi.Konta.OdepnijLicencjeAsync(token, pracownik.Id, idLicencji, anulowanie).ConfigureAwait(true);
                if (!odebranie.Udalo)
                {
                    blad = WynikOperacjiPanelu.Z(odebranie);
                    break;
                }

                odebrani.Add(pracownik.Nazwa);
                // Adds up the waiting counts reported for each removal, so the final message can
                // say how many seats still wait to be released.
                odebranoZNapisem += odebranie.Dane?.LiczbaCzekajacych ?? 0;
            }
        }
        finally
        {
            // Reloads if anything changed, even when a later step failed or threw, so the list
            // matches what the server now holds.
            if (dodani.Count > 0 || odebrani.Count > 0)
            {
                await WczytajAsync(anulowanie).ConfigureAwait(true);
            }
        }

        return blad ?? WynikOperacjiPanelu.Powodzenie(ZdaniaKontPracowniczych.PoZapisaniuDostepu(dodani, odebrani, odebranoZNapisem));
    }

    public async Task<WynikOperacjiPanelu> ZwolnijStanowiskoAsync(int idLicencji, int? idKonta, string? kluczLicencji = null, CancellationToken anulowanie = default)
    {
        // The checks run in this order before the counter starts: device service, then licence
        // key, then this computer's fingerprint. Any refusal leaves Trwa untouched.
        if (_uslugi.Urzadzenia == null)
        {
            return WynikOperacjiPanelu.Odmowa("Ten panel nie umie zwalniać stanowisk. Napisz na pomoc@panel-licencji.example.");
        }

        // An explicit key wins. Otherwise the company licence's key is used, which is missing when
        // the licence is not in the list.
        var klucz = string.IsNullOrWhiteSpace(kluczLicencji) ? Licencja(idLicencji)?.Klucz : kluczLicencji;
        if (string.IsNullOrWhiteSpace(klucz))
        {
            return WynikOperacjiPanelu.Odmowa("Nie wiadomo, której licencji dotyczy zwolnienie. Odśwież listę i spróbuj ponownie.");
        }

        string odcisk;
        try
        {
            // The fingerprint names this computer to the device service. Any exception while
            // reading it becomes a refusal instead of a failed call.
            odcisk = _uslugi.Odcisk();
        }
        catch (Exception)
        {
            return WynikOperacjiPanelu.Odmowa("Nie udało się rozpoznać tego komputera, więc nie wiemy, które stanowisko zwolnić. Napisz na pomoc@panel-licencji.example, zrobimy to po naszej stronie.");
        }

        using var trwa = Operacja();
        var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true) ?? "";
        // The account id is passed as given, so the same call serves an employee seat or, with a
        // null id, the owner's seat; the reason text is fixed.
        var wynik = await _uslugi.Urzadzenia.ZwolnijStanowiskoAsync(token, klucz, odcisk, idKonta, "Zwolnienie z panelu licencji przez właściciela konta", anulowanie).ConfigureAwait(true);
        if (!wynik.Udalo)
        {
            return WynikOperacjiPanelu.Z(wynik);
        }

        await WczytajAsync(anulowanie).ConfigureAwait(true);
        return WynikOperacjiPanelu.Powodzenie(ZdaniaKontPracowniczych.PoZwolnieniu(wynik.Dane!));
    }

    public async Task<WynikOperacjiPanelu> UniewaznijKluczAsync(int idLicencji, CancellationToken anulowanie = default)
    {
        using var trwa = Operacja();
        var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true) ?? "";
        var wynik = await _uslugi.Konta.UniewaznijKluczLicencjiAsync(token, idLicencji, anulowanie).ConfigureAwait(true);
        if (!wynik.Udalo)
        {
            return WynikOperacjiPanelu.Z(wynik);
        }

        await WczytajAsync(anulowanie).ConfigureAwait(true);
        return WynikOperacjiPanelu.Powodzenie("Klucz licencji unieważniony.");
    }

    public void Dispose()
    {
        Wczytaj.Dispose();
    }

    /// <summary>
    /// Shared flow for single-call operations: count the operation, get a token, run the call, and
    /// return the service failure as it stands. On success the message is built before the reload,
    /// from data as it stood when the call finished, and the reload must finish before success is
    /// returned.
    /// </summary>
    private async Task<WynikOperacjiPanelu> WykonajAsync<T>(Func<string, CancellationToken, Task<WynikOperacjiKonta<T>>> operacja, Func<WynikOperacjiKonta<T>, string> zdanie, CancellationToken anulowanie)
    {
        using var trwa = Operacja();
        var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true) ?? "";
        var wynik = await operacja(token, anulowanie).ConfigureAwait(true);
        if (!wynik.Udalo)
        {
            return WynikOperacjiPanelu.Z(wynik);
        }

        var komunikat = zdanie(wynik);
        await WczytajAsync(anulowanie).ConfigureAwait(true);
        return WynikOperacjiPanelu.Powodzenie(komunikat);
    }

    /// <summary>
    /// Errors from the account list only set BladWczytania. The previous rows, counts and
    /// CzyWczytano stay as they were, so an earlier successful view remains visible.
    /// </summary>
    private async Task WczytajAsync(CancellationToken anulowanie)
    {
        var token = await _uslugi.TokenAsync(anulowanie).ConfigureAwait(true) ?? "";
        var wynik = await _uslugi.Konta.ListaAsync(token, anulowanie).ConfigureAwait(true);
        if (!wynik.Udalo || wynik.Dane == null)
        {
            BladWczytania = wynik.Komunikat;
            return;
        }

        IReadOnlyList<LicencjaKonta> licencje;
        try
        {
            licencje = await _uslugi.Licencje.PobierzAsync(anulowanie).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // Bez listy licencji właściciel wciąż zarządza kontami.
            licencje = Array.Empty<LicencjaKonta>();
        }

        var firmowe = new List<LicencjaFirmy>();
        foreach (var licencja in licencje)
        {
            // Licences that come from an employee's own access are skipped, and entries the
            // mapping rejects with null are dropped. What remains are the company's own licences.
            if (licencja.DostepPracownika)
            {
                continue;
            }

            var mapowana = LicencjaFirmy.Z(licencja);
            if (mapowana != null)
            {
                firmowe.Add(mapowana);
            }
        }

        // The licences must be stored before the rows are built, because ZbudujWiersz and
        // Stanowisko look up names and pending releases through Licencja.
        _licencje = firmowe;
        _uzyte = wynik.Dane.Uzyte;
        _limit = wynik.Dane.Limit;
        var pracownicy = new List<WierszPracownika>();
        foreach (var konto in wynik.Dane.Konta)
        {
            pracownicy.Add(ZbudujWiersz(konto));
        }

        _pracownicy = pracownicy;
        BladWczytania = null;
        CzyWczytano = true;
        // The computed properties have no setters, so each one is announced here. Wczytano fires
        // last, once every value is in place.
        Zglos(nameof(Uzyte));
        Zglos(nameof(Limit));
        Zglos(nameof(Licznik));
        Zglos(nameof(UdzialLimitu));
        Zglos(nameof(LimitWykorzystany));
        Zglos(nameof(OpisLimitu));
        Zglos(nameof(Pracownicy));
        Zglos(nameof(Licencje));
        Zglos(nameof(Pusto));
        Wczytano?.Invoke(this, EventArgs.Empty);
    }

    private WierszPracownika ZbudujWiersz(KontoPracownicze konto)
    {
        var dostepy = new List<DostepDoProgramu>();
        var dostepNa = new HashSet<int>();
        // Each licence the account has access to gets a single entry, and the first seat on the
        // same licence is attached to it. The id set records those licences so that seats on other
        // licences can be found afterwards.
        foreach (var licencja in konto.Licencje)
        {
            dostepNa.Add(licencja.IdLicencji);
            StanowiskoPracownika? stanowisko = null;
            foreach (var miejsce in konto.Stanowiska)
            {
                if (miejsce.IdLicencji == licencja.IdLicencji)
                {
                    stanowisko = Stanowisko(konto.Id, miejsce);
                    break;
                }
            }

            // The name comes from the company licence, with its tier, when it is known. Otherwise
            // the product name on the account is used, or a generic label with the id.
            var nazwa = Licencja(licencja.IdLicencji)?.NazwaZPoziomem
                        ?? (string.IsNullOrWhiteSpace(licencja.NazwaProduktu) ? $"Licencja {licencja.IdLicencji}" : licencja.NazwaProduktu!);
            dostepy.Add(new DostepDoProgramu(licencja.IdLicencji, nazwa, stanowisko));
        }

        // Seats on licences the account no longer has access to are kept apart, so they can still
        // be shown and released.
        var samodzielne = new List<StanowiskoPracownika>();
        foreach (var miejsce in konto.Stanowiska)
        {
            if (!dostepNa.Contains(miejsce.IdLicencji))
            {
                samodzielne.Add(Stanowisko(konto.Id, miejsce));
            }
        }

        return new WierszPracownika(konto, dostepy, samodzielne);
    }

    private StanowiskoPracownika Stanowisko(int idKonta, StanowiskoKontaPracowniczego miejsce)
    {
        // The seat starts with its own release flags. A pending release on the company licence for
        // the same account and device also marks it waiting, but the date reported by the seat
        // takes priority.
        var zgloszone = miejsce.ZwolnienieZgloszone;
        var czeka = miejsce.ZwolnienieCzeka;
        var licencja = Licencja(miejsce.IdLicencji);
        if (licencja != null)
        {
            foreach (var oczekiwanie in licencja.CzekajaceZwolnienia)
            {
                if (oczekiwanie.IdKonta == idKonta && oczekiwanie.IdUrzadzenia == miejsce.IdUrzadzenia)
                {
                    czeka = true;
                    zgloszone ??= oczekiwanie.Zgloszone;
                    break;
                }
            }
        }

        // A seat whose access was removed also counts as waiting. It is on this computer when its
        // trimmed name matches the local name, ignoring case.
        return new StanowiskoPracownika(
            miejsce.IdLicencji,
            miejsce.IdUrzadzenia,
            miejsce.NazwaKomputera ?? "",
            miejsce.AktywowanoOd,
            czeka || miejsce.DostepOdebrany,
            string.Equals(miejsce.NazwaKomputera?.Trim(), NazwaKomputera, StringComparison.OrdinalIgnoreCase),
            zgloszone,
            miejsce.DostepOdebrany);
    }

    private LicznikOperacji Operacja()
    {
        return new LicznikOperacji(this);
    }

    /// <summary>
    /// The constructor and Dispose change the counter by one and announce Trwa. Used with using
    /// var, the count drops on every exit path, and the struct holds only a reference to the state.
    /// </summary>
    private readonly struct LicznikOperacji : IDisposable
    {
        private readonly StanKontPracowniczych _stan;

        public LicznikOperacji(StanKontPracowniczych stan)
        {
            _stan = stan;
            _stan._operacje++;
            _stan.Zglos(nameof(Trwa));
        }

        public void Dispose()
        {
            _stan._operacje--;
            _stan.Zglos(nameof(Trwa));
        }
    }
}
