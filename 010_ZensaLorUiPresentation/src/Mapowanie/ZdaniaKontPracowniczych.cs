/*
 * Builds the Polish texts for the staff-account screens. Fixed sentences are constants. Static
 * methods turn account, seat and licence models into status pills (a StanPanelu plus a label),
 * confirmation questions as PytanieKonta, and messages shown after an action. The methods share
 * formatting helpers: dates go through Data, counted nouns through Stanowiska, Osoby or
 * OdmianaPolska.Forma, and name lists through Wyliczenie, so each format matches everywhere.
 * Nothing here writes shared state, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Modele;
using Core = ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Teksty widoków kont pracowniczych: nazwy, odmiany liczebników, pastylki stanu,
/// pytania przed skutkiem i komunikaty po nim.
/// </summary>
public static class ZdaniaKontPracowniczych
{
    /// <summary>
    /// Owner-side fixed sentences start here. Several of them are also reused inside the methods
    /// below, so editing one can change more than one place on screen.
    /// </summary>
    public const string TytulKontPracowniczych = "Konta pracownicze";

    /// <summary>
    /// The text is built by joining string literals with +, which the compiler folds into a single
    /// value, so it can still be declared const.
    /// </summary>
    public const string OpisKontPracowniczych =
        "Pracownik loguje się w programie swoim e-mailem i hasłem, a stanowisko aktywuje " +
        "na licencji firmy. Klucza licencji nie widzi. Licencje, faktury i stanowiska " +
        "zostają przy Twoim koncie.";

    /// <summary>
    /// Short form of the full-limit message. TrescWstazkiLimitu builds the longer ribbon body,
    /// which includes the actual limit number.
    /// </summary>
    public const string LimitWykorzystanyKrotko = "Limit wykorzystany, zaproszenie niedostępne.";
    /// <summary>
    /// PodpowiedzLimitu and TytulWstazkiLimitu hold identical text as separate constants, so
    /// editing one leaves the other unchanged.
    /// </summary>
    public const string PodpowiedzLimitu = "Wykorzystany limit kont pracowniczych";
    public const string TytulWstazkiLimitu = "Wykorzystany limit kont pracowniczych";

    public const string NaglowekPracownikow = "Pracownicy";

    public const string OpisPracownikow =
        "Właściciel widzi imię, nazwisko, e-mail, stan i licencje. Telefonu i danych logowania nie.";

    public const string EtykietaDostepu = "Dostęp do programów i stanowiska";

    public const string TytulPustejListy = "Nie masz jeszcze kont pracowniczych";

    /// <summary>
    /// Body under TytulPustejListy when the owner has no staff accounts; KrokiPustejListy at the
    /// end of the class lists the steps shown with it.
    /// </summary>
    public const string OpisPustejListy =
        "Zaproś osoby, które pracują w programie na Twoich licencjach. Każda dostanie " +
        "własne logowanie, a Ty widzisz, kto zajmuje które stanowisko.";

    public const string TytulZaproszenia = "Zaproś pracownika";
    public const string PodpowiedzEmailaZaproszenia = "Na ten adres wyślemy link. Będzie też loginem pracownika.";

    /// <summary>
    /// Tells the owner that access is picked per program during invitation and can be changed later
    /// in the employee details.
    /// </summary>
    public const string OpisDostepuWZaproszeniu =
        "Zaznacz jeden program, kilka albo wszystkie. Pracownik zobaczy i aktywuje tylko " +
        "zaznaczone. Zmienisz to później w szczegółach pracownika.";

    public const string WidziTylkoSwojeProgramy = "Widzi tylko programy z listy poniżej, bez klucza licencji";

    /// <summary>
    /// Footer for the program list. It states that a seat counts against the licence limit even on
    /// a terminal server, in line with OpisLicznikaStanowisk.
    /// </summary>
    public const string StopkaProgramow =
        "Dostęp nadajesz osobno do każdej licencji: jeden program, kilka albo wszystkie. " +
        "Odpięcie programu odcina pracownika od razu, a stanowisko pracownika w tym " +
        "programie zwalnia Pridefen po akceptacji prośby. Na jednej licencji pracownik ma " +
        "najwyżej jedno stanowisko, a stanowisko zajmuje miejsce z limitu licencji, także " +
        "na serwerze terminali.";

    /// <summary>
    /// Explains that access and seats survive licence expiry, so renewal needs no new activation.
    /// </summary>
    public const string StopkaWygasniecia =
        "Gdy licencja wygaśnie, dostęp i stanowiska zostają. Po przedłużeniu ci sami " +
        "pracownicy pracują dalej, bez ponownej aktywacji.";

    /// <summary>
    /// Description for the suspend action; the effects are spelled out in full by
    /// WstrzymanieDostepu and WstazkaWstrzymania.
    /// </summary>
    public const string OpisWstrzymania =
        "Na urlop albo do wyjaśnienia. Konto, programy i stanowiska zostają, przywrócisz " +
        "je jednym kliknięciem.";

    /// <summary>
    /// Description for the remove action; UsuniecieKonta builds the full confirmation with the seat
    /// list and the limit counter.
    /// </summary>
    public const string OpisUsuniecia =
        "Odcina pracownika od razu. Stanowiska zwalnia Pridefen po akceptacji prośby. " +
        "Adres e-mail będzie można zaprosić ponownie.";

    public const string OpcjaWlasnegoStanowiska =
        "Prośba do Pridefen. Program na Twojej sesji działa do akceptacji.";

    public const string StopkaWyboruOsoby =
        "Zwalniamy jedno stanowisko, po akceptacji Pridefen. Pozostałe osoby pracują dalej.";

    public const string OpisLicznikaStanowisk =
        "Na serwerze terminali każda osoba zajmuje osobne stanowisko.";

    public const string OpisWlasnegoStanowiska = "Stanowisko konta firmy, aktywowane kluczem";
    /// <summary>
    /// Reused by CzekaOd, which adds an optional date and a full stop, and by PastylkaProgramu as a
    /// pill label. Changing it changes both.
    /// </summary>
    public const string CzekaNaZwolnienie = "Czeka na zwolnienie przez Pridefen";
    public const string InneKomputery = "Inne komputery";

    /// <summary>
    /// States that the panel only knows the count of seats on other computers, not their details.
    /// </summary>
    public const string OpisInnychKomputerow =
        "Panel zna tylko liczbę tych stanowisk. Zwolnisz je z programu na tamtym komputerze " +
        "albo przez obsługę Pridefen.";

    /// <summary>
    /// The panel releases seats only on this computer; for another computer it points to unpinning
    /// the program in the access view.
    /// </summary>
    public const string ZwolnienieTylkoTutaj =
        "Panel zwalnia stanowiska tylko na tym komputerze. Stanowisko pracownika na innym " +
        "komputerze zwolnisz odpięciem programu w „Konta z dostępem”.";

    public const string TytulUniewaznieniaKlucza = "Bezpieczeństwo licencji";

    /// <summary>
    /// Explains why key revocation exists even though employees never receive the key.
    /// </summary>
    public const string OpisUniewaznieniaKlucza =
        "Pracownicy klucza nie dostają, logują się swoim kontem. Unieważnij klucz, gdy " +
        "poznał go ktoś, kto nie powinien, np. były pracownik.";

    public const string NapisUniewaznieniaKlucza = "Unieważnij klucz licencji";
    public const string PoUniewaznieniuKlucza = "Klucz licencji unieważniony.";

    /// <summary>
    /// Used when revocation succeeded but reactivating this computer failed. PoUniewaznieniuKlucza
    /// covers the plain success case.
    /// </summary>
    public const string TenKomputerBezAktywacjiPoUniewaznieniu =
        "Klucz licencji unieważniony. Tego komputera nie udało się aktywować ponownie, " +
        "kliknij „Aktywuj ten komputer”.";

    public const string DostepPracownika = "Dostęp pracownika";
    public const string TytulAktywnegoStanowiska = "Ten komputer pracuje na Twoim stanowisku";
    public const string JednoStanowiskoNaLicencji = "Na jednej licencji masz jedno stanowisko";

    public const string CoRobiWlasciciel =
        "Przedłużenie, dokupienie funkcji i zwalnianie stanowisk robi właściciel konta firmy.";

    public const string TytulBrakuLicencjiPracownika = "Nie masz przypisanych licencji";
    /// <summary>
    /// Shown after a recheck that still finds no licence on the employee account.
    /// </summary>
    public const string NadalBrakLicencji = "Sprawdzono. Nadal brak licencji na Twoim koncie.";

    public const string PodpowiedzEmaila =
        "Zmienia obsługa Pridefen, po potwierdzeniu nowego adresu: pomoc@obsluga.example.";

    public const string PodpowiedzNipu = "Wyznacza firmę licencji i faktur. Zmienia obsługa.";

    /// <summary>
    /// Tells an employee which profile fields they may change themselves and which belong to the
    /// owner.
    /// </summary>
    public const string DaneFirmyZmieniaWlasciciel =
        "Dane firmy zmienia tylko właściciel konta firmy. Ty zmieniasz swoje imię, " +
        "nazwisko, telefon i hasło.";

    /// <summary>
    /// This is only hint text. Nothing in this class enforces the 12-character rule.
    /// </summary>
    public const string PodpowiedzNowegoHasla =
        "Co najmniej 12 znaków, inne niż obecne i niż adres e-mail.";

    /// <summary>
    /// Warning shown before a password change. PoZmianieHasla reports the outcome afterwards.
    /// </summary>
    public const string UwagaZmianyHasla =
        "Po zmianie wylogujemy Cię na innych komputerach. Ten zostaje zalogowany. " +
        "Wyślemy e-mail o zmianie hasła z drogą „to nie ja”.";

    /// <summary>Data w jednym formacie wszędzie: 14.06.2026.</summary>
    public static string Data(DateTime chwila) =>
        CzasPolski.Dzien(chwila).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

    /// <summary>Licznik w limicie kont: „1 z 10”, bez nazwy.</summary>
    public static string Licznik(int uzyte, int limit) => $"{uzyte} z {limit}";

    /// <summary>„1 stanowisko”, „2 stanowiska”, „10 stanowisk”.</summary>
    public static string Stanowiska(int liczba) =>
        OdmianaPolska.Ile(liczba, "stanowisko", "stanowiska", "stanowisk");

    /// <summary>„1 osoba”, „2 osoby”, „10 osób”.</summary>
    public static string Osoby(int liczba) =>
        OdmianaPolska.Ile(liczba, "osoba", "osoby", "osób");

    /// <summary>
    /// Pastylka stanu konta w wierszu listy: wstrzymany, czynny, zaproszony czekający
    /// albo zaproszenie wygasłe.
    /// </summary>
    public static (StanPanelu Stan, string Etykieta) Pastylka(KontoPracownicze konto)
    {
        // Suspension is tested first. An account that is both suspended and active therefore shows
        // the warning pill with the suspension label, never "Czynne".
        if (konto.DostepWstrzymany)
        {
            // The date is added only when DostepWstrzymanyOd has a value; otherwise the bare label
            // is used.
            return (StanPanelu.Ostrzezenie,
                konto.DostepWstrzymanyOd is { } od ? $"Dostęp wstrzymany od {Data(od)}" : "Dostęp wstrzymany");
        }
        // Reached only for accounts that are not suspended. An active account gets the Aktywna
        // state with a fixed label.
        if (konto.Czynne)
        {
            return (StanPanelu.Aktywna, "Czynne");
        }
        // An account that is neither suspended nor active is treated as an invitation. Any
        // non-null ZaproszenieWazneDo gives the pending warning pill with that date; only null
        // gives the blocked "expired" pill. The date is not compared with the current time here.
        return konto.ZaproszenieWazneDo is { } wazneDo
            ? (StanPanelu.Ostrzezenie, $"Zaproszony, link do {Data(wazneDo)}")
            : (StanPanelu.Zablokowana, "Zaproszenie wygasło");
    }

    /// <summary>
    /// Opis stanowiska pracownika na liście: na którym komputerze je zajmuje.
    /// </summary>
    public static string OpisStanowiskaNaLiscie(StanowiskoPracownika? stanowisko)
    {
        // A null seat is valid input and means the employee holds no seat on this licence.
        if (stanowisko is null)
        {
            return "Bez stanowiska";
        }
        // A waiting seat shows the computer and the waiting phrase, plus " od" and the date when
        // CzekaOd is known. Other seats show the computer and the activation date from Od.
        return stanowisko.CzekaNaPridefen
            ? $"Stanowisko: {stanowisko.Komputer}, czeka na zwolnienie przez Pridefen" +
              (stanowisko.CzekaOd is { } zgloszone ? $" od {Data(zgloszone)}" : string.Empty)
            : $"Stanowisko: {stanowisko.Komputer}, od {Data(stanowisko.Od)}";
    }

    /// <summary>„Czeka na zwolnienie przez Pridefen”, z datą prośby, gdy jest znana.</summary>
    public static string CzekaOd(DateTime? zgloszone) =>
        $"{CzekaNaZwolnienie}{(zgloszone is { } od ? $" od {Data(od)}" : string.Empty)}.";

    /// <summary>Powód w szczegółach stanowiska: prośba o zwolnienie czeka, program działa.</summary>
    public static string PowodCzekania(DateTime? zgloszone) =>
        $"Prośba o zwolnienie{(zgloszone is { } od ? $" z {Data(od)}" : string.Empty)} czeka na akceptację Pridefen. Do tego czasu program na tym stanowisku działa.";

    /// <summary>
    /// Opis limitu kont: suma stanowisk czynnych licencji, ze składnikami po nazwie licencji.
    /// </summary>
    public static string OpisLimitu(IEnumerable<LicencjaFirmy> czynneLicencje)
    {
        // Collects "name count" parts. For example, licences A with 3 seats and B with 2 give "A
        // 3" and "B 2".
        var skladniki = new List<string>();
        // A null sequence is treated as empty, which yields the sentence without any breakdown.
        foreach (var licencja in czynneLicencje ?? Array.Empty<LicencjaFirmy>())
        {
            // Entries are filtered again on Czynna, so an inactive licence in the input is
            // skipped. A licence with zero or negative Stanowiska has no cap and adds nothing to
            // the breakdown.
            if (licencja.Czynna && licencja.Stanowiska > 0)
            {
                skladniki.Add($"{licencja.Nazwa} {licencja.Stanowiska}");
            }
        }
        // With no parts the colon is dropped entirely. In the example above the suffix becomes ":
        // A 3, B 2".
        var z = skladniki.Count == 0 ? string.Empty : $": {string.Join(", ", skladniki)}";
        // The closing sentence always follows, noting that pending and expired invitations also
        // count toward the limit.
        return $"Limit to suma stanowisk czynnych licencji{z}. Zaproszenia, które czekają albo wygasły, też się liczą.";
    }

    /// <summary>Wstążka limitu nad listą przy pełnym limicie.</summary>
    public static string TrescWstazkiLimitu(int limit) =>
        $"Masz {limit} z {limit} {OdmianaPolska.Forma(limit, "konta", "kont", "kont")}. " +
        "Żeby zaprosić kolejną osobę, usuń konto, którego nikt nie używa, np. z wygasłym zaproszeniem.";

    /// <summary>
    /// Opis licencji w wyborze kreatora zaproszenia: stanowiska i osoby, które mają już dostęp.
    /// </summary>
    public static string OpisOpcjiLicencji(LicencjaFirmy licencja, int osobZDostepem) =>
        (licencja.Stanowiska > 0
            ? $"{Stanowiska(licencja.Stanowiska)}, zajęte {licencja.Zajete}."
            : "Bez limitu stanowisk.")
        + (osobZDostepem > 0
            ? $" Dostęp ma już {Osoby(osobZDostepem)}."
            : " Nikt jeszcze nie ma dostępu.");

    /// <summary>
    /// Ostrzeżenie, gdy osób z dostępem jest więcej niż stanowisk, które zostają dla
    /// pracowników; null, gdy nadmiaru nie ma.
    /// </summary>
    public static string Nadmiar(LicencjaFirmy licencja, int osobZDostepem, int stanowiskWlasciciela)
    {
        // A licence without a positive seat cap can never be over-subscribed, so it never gets a
        // warning.
        if (licencja.Stanowiska <= 0)
        {
            // Null means there is nothing to warn about; callers must handle a null result.
            return null;
        }
        // A negative owner seat count is clamped to zero, so it cannot inflate the seats left for
        // staff.
        var wlasne = Math.Max(0, stanowiskWlasciciela);
        // Seats left for staff. This is zero or negative when the owner holds all the seats or
        // more.
        var zwolnia = licencja.Stanowiska - wlasne;
        // Example: 5 seats and the owner holds 2, so 3 remain. With 3 people with access the
        // result is null; with 4 a warning is built.
        if (osobZDostepem <= zwolnia)
        {
            return null;
        }
        // The lead sentence names the licence, the people count and the seat count. The owner's
        // share is mentioned only when it is above zero, and the sentence ends with ". " so the
        // next sentence can follow directly.
        var opis = $"{licencja.Nazwa}: dostęp ma {Osoby(osobZDostepem)}, a licencja ma {Stanowiska(licencja.Stanowiska)}" +
                   (wlasne > 0 ? $", z czego {wlasne} zajmujesz Ty" : string.Empty) + ". ";
        // When nothing is left for staff, nobody can take a seat, so the sentence about who gets
        // one is skipped.
        if (zwolnia <= 0)
        {
            return opis + "Pracownicy zobaczą brak wolnych stanowisk, dopóki miejsce się nie zwolni.";
        }
        // One free seat gets singular wording. Otherwise the count goes through Osoby, so in the
        // 5-seat example with 4 people the text speaks of the first 3.
        var kto = zwolnia == 1
            ? "Pierwsza osoba, która aktywuje program, zajmie stanowisko."
            : $"Pierwsze {Osoby(zwolnia)}, które aktywują program, zajmą stanowiska.";
        // The remaining people are told they will see no free seats until one is released.
        return opis + $"{kto} Pozostałe zobaczą brak wolnych stanowisk, dopóki miejsce się nie zwolni.";
    }

    /// <summary>
    /// Opis zaproszenia w kreatorze: ważność linku i miejsce w limicie po wysłaniu.
    /// </summary>
    public static string InfoZaproszenia(DateTime waznyDo, int uzyte, int limit) =>
        $"Link działa jeden raz i jest ważny 7 dni, do {Data(waznyDo)}. Pracownik sam ustawi hasło. "
        + "Klucza licencji nie zobaczy: stanowisko aktywuje swoim kontem. "
        + $"Zaproszenie zajmuje miejsce w limicie od razu: po wysłaniu {uzyte + 1} z {limit} kont pracowniczych.";

    /// <summary>
    /// Odmowa zaproszenia przez limit dzienny, z wartością limitu i radą „spróbuj jutro”.
    /// </summary>
    /// <remarks>
    /// Bez wartości limitu zostaje zdanie z SDK.
    /// </remarks>
    public static string LimitZaproszenNaDobe(int? limit)
    {
        // A null limit means the caller has no number to show.
        if (limit is not { } dzienny)
        {
            // Falls back to the SDK sentence for the INVITATION_DAILY_LIMIT code, so the wording
            // stays as the SDK defines it.
            return Core.ZdaniaKontaPracownika.Opis("INVITATION_DAILY_LIMIT");
        }
        // With a number, the noun form comes from OdmianaPolska.Forma, and the text adds that
        // resends also count.
        return $"Wysłano już {dzienny} {OdmianaPolska.Forma(dzienny, "zaproszenie", "zaproszenia", "zaproszeń")} " +
               "w ciągu doby. Spróbuj jutro. Ponowne wysłania też się liczą.";
    }

    /// <summary>Wyliczenie po polsku: „A”, „A i B”, „A, B i C”.</summary>
    public static string Wyliczenie(IReadOnlyList<string> programy)
    {
        // Null and empty lists both give an empty string, so callers can concatenate the result
        // without checks.
        if (programy is null || programy.Count == 0)
        {
            return string.Empty;
        }
        // A single item is returned as it is, with no separator.
        if (programy.Count == 1)
        {
            return programy[0];
        }
        // Copies every item except the last. For A, B, C the array holds A and B.
        var poczatek = new string[programy.Count - 1];
        for (var i = 0; i < poczatek.Length; i++)
        {
            poczatek[i] = programy[i];
        }
        // Joins the head with commas and adds the last item after " i ". So A, B, C gives "A, B i
        // C", and two items give "A i B" with no comma.
        return $"{string.Join(", ", poczatek)} i {programy[programy.Count - 1]}";
    }

    /// <summary>
    /// Komunikat po wysłaniu zaproszenia. Bez imienia mówi o pracowniku.
    /// </summary>
    public static PytanieKonta ZaproszenieWyslane(
        string email, DateTime waznyDo, string imie, IReadOnlyList<string> programy)
    {
        // A blank or whitespace name falls back to the generic word. A real name is trimmed so
        // stray spaces do not appear inside the sentence.
        var osoba = string.IsNullOrWhiteSpace(imie) ? "Pracownik" : imie.Trim();
        // Null and empty program lists get the same no-access phrase. Otherwise the names are
        // joined by Wyliczenie.
        var dostep = programy is null || programy.Count == 0
            ? ", na razie bez dostępu do programów"
            : $", z dostępem do {Wyliczenie(programy)}";
        // Arguments are positional. Here the third is false; in this class it is true only for the
        // removal, suspension, unpinning, seat-release and key-revocation questions. Body
        // sentences go in the fifth slot with null in the sixth, while the confirmation questions
        // put their effects list in the sixth.
        return new PytanieKonta(
            "Zaproszenie wysłane",
            "Gotowe",
            false,
            null,
            new[]
            {
                $"Wysłaliśmy link do {email}. Działa do {Data(waznyDo)}.",
                $"{osoba} jest już na liście ze stanem „Zaproszony”{dostep}. Gdy ustawi hasło, stan zmieni się na „Czynne”. Jeśli mail nie dotrze, sprawdź spam albo wyślij zaproszenie ponownie.",
            },
            null);
    }

    /// <summary>Pytanie o ponowne wysłanie zaproszenia.</summary>
    public static PytanieKonta PonowienieZaproszenia(WierszPracownika pracownik, DateTime waznyDo) =>
        new(
            "Wysłać zaproszenie ponownie?",
            "Wyślij ponownie",
            false,
            Osoba(pracownik),
            new[]
            {
                $"Wyślemy nowy link ważny 7 dni, do {Data(waznyDo)}. Poprzedni link przestanie działać.",
            },
            null,
            "Ponowne wysłanie liczy się do limitu 10 zaproszeń na dobę.");

    /// <summary>Komunikat po ponownym wysłaniu, z terminem, gdy jest znany.</summary>
    public static string ZaproszeniePonowione(DateTime? waznyDo) =>
        waznyDo is { } wazny ? $"Zaproszenie wysłane ponownie. Link działa do {Data(wazny)}." : "Zaproszenie wysłane ponownie.";

    /// <summary>
    /// Nazwa i adres pracownika razem; gdy nazwa powtarza adres, zostaje sam adres.
    /// </summary>
    public static string Osoba(WierszPracownika pracownik) =>
        string.Equals(pracownik.Nazwa, pracownik.Email, StringComparison.OrdinalIgnoreCase)
            ? pracownik.Email
            : $"{pracownik.Nazwa}, {pracownik.Email}";

    /// <summary>
    /// Nazwa konta pracownika po nazwie firmy; bez niej „Twojej firmy”.
    /// </summary>
    public static string KontoPracownikaFirmy(string nazwaFirmy) =>
        string.IsNullOrWhiteSpace(nazwaFirmy)
            ? "Konto pracownika Twojej firmy"
            : $"Konto pracownika firmy {nazwaFirmy.Trim()}";

    /// <summary>Wstążka wstrzymania w szczegółach pracownika.</summary>
    public static (string Tytul, string Tresc) WstazkaWstrzymania(WierszPracownika pracownik) => (
        pracownik.Konto.DostepWstrzymanyOd is { } od
            ? $"Dostęp wstrzymany od {Data(od)}"
            : "Dostęp wstrzymany",
        $"{pracownik.Imie} nie zaloguje się, a program na stanowisku pracownika nie działa. "
        + $"Konto, programy i stanowiska zostają, a stanowisko dalej zajmuje miejsce w limicie licencji. "
        + $"Po przywróceniu {pracownik.Imie} loguje się ponownie, bez ponownej aktywacji.");

    /// <summary>
    /// Pastylka programu pracownika: bez stanowiska, czeka na zwolnienie albo ma stanowisko.
    /// </summary>
    public static (StanPanelu Stan, string Etykieta) PastylkaProgramu(StanowiskoPracownika? stanowisko) =>
        stanowisko is null
            ? (StanPanelu.Spokoj, "Bez stanowiska")
            : stanowisko.CzekaNaPridefen
                ? (StanPanelu.Ostrzezenie, CzekaNaZwolnienie)
                : (StanPanelu.Aktywna, "Ma stanowisko");

    /// <summary>Podtytuł programu w szczegółach pracownika.</summary>
    public static string OpisProgramu(StanowiskoPracownika? stanowisko, bool zaproszony) =>
        stanowisko is null
            ? (zaproszony
                ? "Stanowisko aktywuje po przyjęciu zaproszenia."
                : "Pracownik może aktywować stanowisko w programie.")
            : $"Komputer {stanowisko.Komputer}" +
              (stanowisko.TenKomputer ? " (ten komputer)" : string.Empty) +
              $", aktywowane {Data(stanowisko.Od)}." +
              (stanowisko.OdebranyDostep
                  ? " Dostęp odebrany, stanowisko czeka na zwolnienie przez Pridefen."
                  : stanowisko.CzekaNaPridefen
                      ? $" {PowodCzekania(stanowisko.CzekaOd)}"
                      : string.Empty);

    /// <summary>Przywrócenie: zdanie pod przyciskiem „Przywróć dostęp”.</summary>
    public static string OpisPrzywrocenia(WierszPracownika pracownik) =>
        $"{pracownik.Imie} zaloguje się ponownie swoim hasłem. Program na stanowisku pracownika zadziała bez ponownej aktywacji.";

    /// <summary>
    /// Pytanie o odpięcie programu pracownika. Stanowisko na tej licencji zwalnia
    /// Pridefen po akceptacji prośby.
    /// </summary>
    public static PytanieKonta OdpiecieProgramu(WierszPracownika pracownik, LicencjaFirmy licencja)
    {
        // Looks up the seat on this specific licence. Null means no seat, which changes both the
        // effects list and the note.
        var stanowisko = pracownik.StanowiskoNa(licencja.Id);
        // The first effect always applies: the program disappears from the employee's list at
        // once.
        var skutki = new List<string>
        {
            "Program zniknie z listy pracownika od razu.",
        };
        // The seat-related effects are added only when a seat exists on this licence.
        if (stanowisko is not null)
        {
            // Names the computer and says the program stops at the next licence check.
            skutki.Add($"Program na stanowisku pracownika, na {stanowisko.Komputer}, przestanie działać przy następnym sprawdzeniu licencji.");
            // Usage figures appear only for licences with a positive cap, for example " (zajęte 2
            // z 5)." Uncapped licences end with a plain full stop.
            skutki.Add(
                "Stanowisko zwolni Pridefen po akceptacji prośby. Do tego czasu zajmuje miejsce w licencji" +
                (licencja.Stanowiska > 0 ? $" (zajęte {licencja.Zajete} z {licencja.Stanowiska})." : "."));
        }
        // Always the last effect, after the seat lines when they are present.
        skutki.Add("Inne programy pracownika działają dalej.");
        // The title carries the licence name. The note about replacing the AI key is passed only
        // when a seat exists; otherwise null is passed.
        return new PytanieKonta(
            $"Odpiąć program {licencja.Nazwa}?",
            "Odepnij program",
            true,
            Osoba(pracownik),
            null,
            skutki,
            stanowisko is null
                ? null
                : "Jeśli program pracownika pobrał klucz AI konta, wymienimy go. Pozostałe komputery dostaną nowy przy następnym połączeniu.");
    }

    /// <summary>Komunikat po odebraniu dostępu, z liczbą stanowisk czekających i zwolnionych.</summary>
    public static string PoOdebraniuDostepu(string poczatek, WynikOdebraniaDostepu wynik)
    {
        // Starts from the caller's sentence and appends parts, each one prefixed with a space.
        var zdanie = poczatek;
        // A null result, or a missing or zero waiting count, adds nothing.
        if (wynik?.LiczbaCzekajacych is { } czekajace && czekajace > 0)
        {
            // One waiting seat gets a fixed sentence. More than one uses the counted noun from
            // Stanowiska and a verb form picked by OdmianaPolska.Forma.
            zdanie += " " + (czekajace == 1
                ? "Stanowisko czeka na zwolnienie przez Pridefen."
                : $"{Stanowiska(czekajace)} {OdmianaPolska.Forma(czekajace, "czeka", "czekają", "czeka")} na zwolnienie przez Pridefen.");
        }
        // Released seats are reported after the waiting ones, and only when the count is above
        // zero.
        if (wynik?.ZwolnioneStanowiska is { } zwolnione && zwolnione > 0)
        {
            zdanie += $" Zwolniono {Stanowiska(zwolnione)}.";
        }
        // With a null result, or with both counts empty, the caller's sentence comes back
        // unchanged.
        return zdanie;
    }

    /// <summary>Pytanie o nadanie dostępu do licencji, której pracownik nie ma.</summary>
    public static PytanieKonta DodanieProgramu(WierszPracownika pracownik) =>
        new(
            "Dodaj program",
            "Dodaj",
            false,
            Osoba(pracownik),
            new[]
            {
                "Lista Twoich licencji, do których pracownik nie ma jeszcze dostępu.",
            },
            null,
            "Pracownik zobaczy program w panelu (bez klucza) i aktywuje w nim stanowisko swoim kontem. Na licencjach z przypisanymi firmami (NIP) tylko na firmach, które już są na licencji.");

    /// <summary>Komunikat po nadaniu dostępów z listy.</summary>
    public static string PoDodaniuProgramow(WierszPracownika pracownik, IReadOnlyList<string> programy) =>
        $"{(programy.Count == 1 ? "Dodano program " : "Dodano programy ")}{Wyliczenie(programy)}. " +
        $"{pracownik.Nazwa} zobaczy je w panelu.";

    /// <summary>
    /// Pytanie o zwolnienie stanowiska pracownika przez prośbę do Pridefen. Do akceptacji
    /// program pracownika działa; potem pracownik może aktywować stanowisko ponownie,
    /// jeśli licencja ma wolne miejsce.
    /// </summary>
    public static PytanieKonta ZwolnienieStanowiskaPracownika(
        WierszPracownika pracownik,
        StanowiskoPracownika stanowisko,
        LicencjaFirmy licencja) =>
        new(
            "Zwolnić stanowisko pracownika?",
            "Zwolnij stanowisko",
            true,
            Osoba(pracownik),
            new[]
            {
                $"{stanowisko.Komputer}, {licencja.Nazwa}. Wyślemy prośbę do Pridefen. Po akceptacji stanowisko zostanie zwolnione, a do tego czasu program pracownika działa i zajmuje miejsce w licencji. Twoje stanowisko i stanowiska innych osób na tym komputerze zostają.",
            },
            null,
            "Po zwolnieniu pracownik może aktywować stanowisko ponownie, jeśli licencja ma wolne miejsce. Żeby tego nie mógł, odepnij mu program.");

    /// <summary>
    /// Pytanie o zwolnienie własnego stanowiska na tym komputerze.
    /// </summary>
    public static PytanieKonta ZwolnienieWlasnegoStanowiska(
        string komputer,
        LicencjaFirmy licencja) =>
        new(
            "Zwolnić Twoje stanowisko na tym komputerze?",
            "Zwolnij stanowisko",
            true,
            null,
            new[]
            {
                $"{komputer}, {licencja.Nazwa}. Wyślemy prośbę do Pridefen. Po akceptacji program na Twojej sesji przestanie działać do ponownej aktywacji, a do tego czasu działa jak dotąd. Stanowiska innych osób na tym komputerze zostają.",
            });

    /// <summary>
    /// Tytuł wyboru osoby na zajętym stanowisku (SEAT_CHOICE_REQUIRED), ze zdań
    /// <see cref="Core.ZdaniaKontaPracownika"/>.
    /// </summary>
    public static string TytulWyboruOsoby =>
        Core.ZdaniaKontaPracownika.Tytul("SEAT_CHOICE_REQUIRED");

    /// <summary>Uzasadnienie wyboru (jw.).</summary>
    public static string OpisWyboruOsoby =>
        Core.ZdaniaKontaPracownika.Opis("SEAT_CHOICE_REQUIRED");

    /// <summary>Potwierdzenie zwolnienia: prośba czeka albo stanowisko zwolnione, z licznikiem, gdy serwer go poda.</summary>
    /// <param name="wynik">Wynik SDK; tryb na <see cref="WynikZwolnieniaStanowiska.Rodzaj"/>.</param>
    public static string PoZwolnieniu(WynikZwolnieniaStanowiska wynik)
    {
        // With a null result the null-conditional yields null, which is not RequestPending, so
        // this branch is skipped.
        if (wynik?.Rodzaj == ZwolnienieStanowiska.RequestPending)
        {
            // ProsbaJuzCzekala separates a repeated request from a new one. The repeated-request
            // text includes the original date only when ProsbaZgloszona is known.
            return wynik.ProsbaJuzCzekala
                ? $"Prośba o zwolnienie tego stanowiska już czeka na Pridefen{(wynik.ProsbaZgloszona is { } od ? $" (od {Data(od)})" : string.Empty)}. Program na nim działa do jej rozpatrzenia."
                : "Prośba wysłana. Stanowisko czeka na zwolnienie przez Pridefen, do tego czasu program na nim działa.";
        }
        // Any other kind, or a null result, reads as released. The counter is added only when both
        // ZajeteStanowiska and Stanowiska are present; for example 2 and 5 give "Zajęte 2 z 5."
        return wynik?.ZajeteStanowiska is { } zajete && wynik.Stanowiska is { } miejsca
            ? $"Stanowisko zwolnione. Zajęte {zajete} z {miejsca}."
            : "Stanowisko zwolnione.";
    }

    /// <summary>
    /// Pytanie o usunięcie konta pracownika: odcięcie od razu, stanowiska zwalnia
    /// Pridefen po akceptacji prośby, miejsce w limicie kont wraca.
    /// </summary>
    public static PytanieKonta UsuniecieKonta(
        WierszPracownika pracownik,
        Func<int, string> nazwyLicencji,
        int uzyte,
        int limit)
    {
        // Immediate loss of access is always the first effect.
        var skutki = new List<string>
        {
            "Pracownik od razu traci dostęp, także w programie, który ma teraz otwarty.",
        };
        // Holds one "computer (licence name)" entry per seat, in the order pracownik.Stanowiska
        // yields them.
        var zPelnej = new List<string>();
        foreach (var stanowisko in pracownik.Stanowiska)
        {
            // The caller's nazwyLicencji function turns each seat's licence id into the display
            // name.
            zPelnej.Add($"{stanowisko.Komputer} ({nazwyLicencji(stanowisko.IdLicencji)})");
        }
        // With no seats there is no seat sentence at all.
        if (zPelnej.Count > 0)
        {
            // One seat uses singular wording. Several seats are joined with commas, and the verb
            // and the noun switch to plural.
            skutki.Add(zPelnej.Count == 1
                ? $"Stanowisko pracownika: {zPelnej[0]}. Zwolni je Pridefen po akceptacji prośby, do tego czasu zajmuje miejsce w licencji."
                : $"Stanowiska pracownika: {string.Join(", ", zPelnej)}. Zwolni je Pridefen po akceptacji prośby, do tego czasu zajmują miejsce w licencjach.");
        }
        // Stated for every removal, after any seat line.
        skutki.Add("Usuniemy imię, nazwisko i e-mail. Ten adres możesz potem zaprosić ponownie.");
        // The counter line needs a positive limit and at least one used slot, so it never shows a
        // negative count. For example, 4 of 10 becomes "4 z 10 → 3 z 10".
        if (limit > 0 && uzyte > 0)
        {
            skutki.Add($"Miejsce w limicie kont wraca: {Licznik(uzyte, limit)} → {Licznik(uzyte - 1, limit)}.");
        }
        // Only this question passes RodzajUwagi.Alarm as its last argument, right after the note
        // that the action cannot be undone.
        return new PytanieKonta(
            "Usunąć konto pracownika?",
            "Usuń konto",
            true,
            Osoba(pracownik),
            null,
            skutki,
            "Tego nie da się cofnąć. Jeśli chcesz tylko na chwilę odciąć pracownika, wybierz „Wstrzymaj dostęp”. Jeśli pracownik znał klucz licencji, wymień go w szczegółach licencji.",
            RodzajUwagi.Alarm);
    }

    /// <summary>Pytanie o wstrzymanie dostępu pracownika.</summary>
    public static PytanieKonta WstrzymanieDostepu(WierszPracownika pracownik, Func<int, LicencjaFirmy> licencje)
    {
        // The first effect names the employee by Imie and covers both login and any program that
        // is already running.
        var skutki = new List<string>
        {
            $"{pracownik.Imie} od razu traci dostęp: nie zaloguje się, a program na stanowisku pracownika przestaje działać, także ten otwarty teraz.",
        };
        // Only the first seat from pracownik.Stanowiska is used; any further seats are not
        // mentioned.
        StanowiskoPracownika pierwsze = null;
        // The loop exits after one pass, which takes the first element of the sequence without
        // indexing it.
        foreach (var stanowisko in pracownik.Stanowiska)
        {
            pierwsze = stanowisko;
            break;
        }
        // With no seat, the shorter sentence is used, without any seat or licence figures.
        if (pierwsze is null)
        {
            skutki.Add("Konto i programy zostają.");
        }
        else
        {
            // The licence is fetched through the caller's function by the seat's licence id, and
            // the result may be null.
            var licencja = licencje(pierwsze.IdLicencji);
            // Usage such as " (2 z 5)." is added only when the licence was found and has a
            // positive cap; otherwise the sentence ends with a plain full stop.
            skutki.Add($"Konto, programy i stanowiska zostają. Stanowisko na {pierwsze.Komputer} dalej zajmuje miejsce w limicie licencji" + (licencja is not null && licencja.Stanowiska > 0 ? $" ({licencja.Zajete} z {licencja.Stanowiska})." : "."));
        }
        // Always the last effect. After it comes the note that suggests freeing a seat instead of
        // suspending.
        skutki.Add($"Po przywróceniu {pracownik.Imie} loguje się ponownie, a program działa bez ponownej aktywacji.");
        // No RodzajUwagi is passed here, unlike UsuniecieKonta, which passes Alarm.
        return new PytanieKonta(
            "Wstrzymać dostęp pracownika?",
            "Wstrzymaj dostęp",
            true,
            Osoba(pracownik),
            null,
            skutki,
            "Potrzebujesz wolnego miejsca dla kogoś innego? Odepnij program pracownika albo poproś o zwolnienie stanowiska pracownika.");
    }

    /// <summary>Komunikat po wstrzymaniu.</summary>
    public static string PoWstrzymaniu(WierszPracownika pracownik) =>
        $"Dostęp wstrzymany. {pracownik.Nazwa} nie zaloguje się do czasu przywrócenia.";

    /// <summary>Komunikat po przywróceniu.</summary>
    public static string PoPrzywroceniu(WierszPracownika pracownik) =>
        $"Dostęp przywrócony. {pracownik.Imie} loguje się ponownie, program działa bez ponownej aktywacji.";

    /// <summary>
    /// Opis wiersza komputera: liczba stanowisk, przy kilku jako serwer terminali.
    /// </summary>
    public static string OpisKomputera(int liczbaStanowisk) =>
        liczbaStanowisk <= 1 ? Stanowiska(liczbaStanowisk) : $"serwer terminali, {Stanowiska(liczbaStanowisk)}";

    /// <summary>Opis wiersza stanowiska pracownika na komputerze.</summary>
    public static string OpisStanowiskaPracownika(StanowiskoPracownika stanowisko) =>
        "Konto pracownika" + (stanowisko.OdebranyDostep
            ? " (dostęp odebrany)"
            : string.Empty) + $", aktywowane {Data(stanowisko.Od)}" + (stanowisko.CzekaNaPridefen
            ? $". {CzekaOd(stanowisko.CzekaOd)}"
            : string.Empty);

    /// <summary>Liczba stanowisk konta firmy w wierszu komputera.</summary>
    public static string StanowiskaKontaFirmy(int liczba) =>
        $"{Stanowiska(liczba)} konta firmy";

    /// <summary>
    /// Stanowisko konta z dostępem na tej licencji, w edycji dostępu.
    /// </summary>
    public static string OpisKontaZDostepem(WierszPracownika pracownik, int idLicencji)
    {
        // Only the seat on the licence being edited is considered.
        var stanowisko = pracownik.StanowiskoNa(idLicencji);
        // "(ten komputer)" comes first. A waiting seat then adds the waiting phrase, with the date
        // only when CzekaOd is known.
        return stanowisko is null
            ? "Bez stanowiska"
            : $"Stanowisko na {stanowisko.Komputer}" +
              (stanowisko.TenKomputer ? " (ten komputer)" : string.Empty) +
              (stanowisko.CzekaNaPridefen ? $", czeka na zwolnienie przez Pridefen{(stanowisko.CzekaOd is { } od ? $" od {Data(od)}" : string.Empty)}" : string.Empty);
    }

    /// <summary>Stan konta w edycji dostępu, po zaznaczeniu albo odznaczeniu licencji.</summary>
    public static string OpisWEdycjiDostepu(WierszPracownika pracownik, int idLicencji, bool zaznaczony)
    {
        // Compares the saved access with the checkbox state to describe what saving will do.
        var bylo = pracownik.MaDostep(idLicencji);
        var stanowisko = pracownik.StanowiskoNa(idLicencji);
        // With no saved access, checked means a grant waiting to be saved, and unchecked means
        // nothing changes.
        if (!bylo)
        {
            return zaznaczony
                ? "Nowy dostęp, zapiszesz go przyciskiem „Zapisz”."
                : "Bez dostępu";
        }
        // Saved access that is now unchecked will be removed on save. The seat sentence is added
        // only when a seat exists.
        if (!zaznaczony)
        {
            return stanowisko is null
                ? "Dostęp zostanie odpięty po „Zapisz”."
                : $"Dostęp zostanie odpięty po „Zapisz”. Stanowisko na {stanowisko.Komputer} zwolni Pridefen po akceptacji.";
        }
        // Saved access that is still checked: a seat takes priority, then a suspended account
        // shows its EtykietaPastylki label, and otherwise the no-seat text is used.
        return stanowisko is not null
            ? $"Ma stanowisko na {stanowisko.Komputer}. Odznaczenie odetnie dostęp od razu, a stanowisko zwolni Pridefen po akceptacji."
            : pracownik.Wstrzymany ? pracownik.EtykietaPastylki : "Bez stanowiska";
    }

    /// <summary>Tytuł widoku po nazwie programu.</summary>
    public static string TytulEdycjiDostepu(LicencjaFirmy licencja) =>
        $"Konta z dostępem do {licencja.Nazwa}";

    /// <summary>Komunikat po zapisaniu dostępów.</summary>
    public static string PoZapisaniuDostepu(
        IReadOnlyList<string> dodani, IReadOnlyList<string> odpieci, int czekajace)
    {
        // Sentences are appended in a fixed order: added names, unpinned names, then waiting
        // seats.
        var zdanie = "Dostęp zapisany.";
        // An empty list adds nothing. Names are joined by Wyliczenie, so three names read "A, B i
        // C".
        if (dodani.Count > 0)
        {
            zdanie += $" Nowy dostęp: {Wyliczenie(dodani)}.";
        }
        if (odpieci.Count > 0)
        {
            zdanie += $" Odpięto: {Wyliczenie(odpieci)}.";
        }
        // A zero or negative count adds nothing. One seat uses the singular sentence; more use
        // Stanowiska and Forma.
        if (czekajace > 0)
        {
            zdanie += czekajace == 1
                ? " Stanowisko czeka na zwolnienie przez Pridefen."
                : $" {Stanowiska(czekajace)} {OdmianaPolska.Forma(czekajace, "czeka", "czekają", "czeka")} na zwolnienie przez Pridefen.";
        }
        // With nothing else to report, only "Dostęp zapisany." remains.
        return zdanie;
    }

    /// <summary>Pytanie o unieważnienie klucza licencji.</summary>
    public static PytanieKonta UniewaznienieKlucza() =>
        new(
            "Unieważnić klucz licencji?",
            "Unieważnij klucz",
            true,
            null,
            null,
            new[]
            {
                "Obecny klucz przestanie działać od razu, także jeśli ktoś go skopiował.",
                "Komputery aktywowane tym kluczem trzeba aktywować ponownie: zaloguj się w programie i kliknij „Aktywuj ten komputer”.",
                "Programy pracowników aktywują się ponownie same, jeśli licencja ma wolne miejsce.",
                "Klucz AI konta też wymienimy, jeśli pobrał go któryś z programów pracowników.",
            });

    /// <summary>Wstęp programu pracownika.</summary>
    public static string WstepProgramuPracownika(string nazwaFirmy) =>
        ZKropka(
            "Logujesz się kontem pracownika " + (string.IsNullOrWhiteSpace(nazwaFirmy) ? "firmy" : $"firmy {nazwaFirmy.Trim()}"))
        + " Klucza licencji nie potrzebujesz: stanowisko aktywujesz tym kontem.";

    /// <summary>Zdanie kończy kropka; dopisuje ją, gdy jej nie ma.</summary>
    internal static string ZKropka(string zdanie) =>
        zdanie.EndsWith(".", StringComparison.Ordinal) ? zdanie : zdanie + ".";

    /// <summary>
    /// Wiersz licencji przypisanej do konta pracownika: ważność, stanowiska i stan
    /// tego komputera.
    /// </summary>
    public static string OpisLicencjiPracownika(LicencjaFirmy licencja, bool tegoProgramu, bool aktywowanaTutaj)
    {
        // A date is printed only when its year is below 2099. A null date, or any later one, gives
        // the open-ended wording.
        var waznosc = licencja.WaznaDo is { } wazna && wazna.Year < 2099
            ? $"Ważna do {Data(wazna)}."
            : "Bezterminowa.";
        // A licence that is assigned but not used by this program stops after the validity
        // sentence, with no seat details.
        if (!tegoProgramu)
        {
            return $"{waznosc} Licencja przypisana, ale ten program jej nie używa.";
        }
        // Seat usage appears only for capped licences. The last sentence always says whether this
        // computer holds the user's seat.
        return $"{waznosc}" +
               (licencja.Stanowiska > 0
                   ? $" Stanowiska: {licencja.Zajete} z {licencja.Stanowiska} zajęte."
                   : string.Empty) +
               (aktywowanaTutaj
                   ? " Ten komputer: Twoje stanowisko."
                   : " Ten komputer: bez stanowiska.");
    }

    /// <summary>
    /// Opis stanowiska aktywnego na tym komputerze: konto i data aktywacji.
    /// </summary>
    public static string TrescAktywnegoStanowiska(string email, DateTime? kiedy) =>
        $"Aktywowane kontem {(string.IsNullOrWhiteSpace(email) ? "pracownika" : email.Trim())}" +
        (kiedy is { } data ? $", {Data(data)}" : string.Empty) +
        ". Program działa, także gdy się wylogujesz.";

    /// <summary>
    /// Podpis licencji firmy z datą ważności albo jako bezterminowej.
    /// </summary>
    public static string LicencjaFirmyWaznaDo(string nazwaFirmy, DateTime? waznaDo)
    {
        // The trimmed company name is added only when it is not blank.
        var tozsamosc = "Licencja firmy" +
            (string.IsNullOrWhiteSpace(nazwaFirmy) ? string.Empty : $" {nazwaFirmy.Trim()}");
        // Uses the same year-2099 cut-off as OpisLicencjiPracownika, so both show a licence's
        // validity the same way.
        return waznaDo is { } wazna && wazna.Year < 2099
            ? $"{tozsamosc}, ważna do {Data(wazna)}."
            : $"{tozsamosc}, bezterminowa.";
    }

    /// <summary>Stanowiska licencji: zajęte z limitu albo bez limitu.</summary>
    public static string StanowiskaLicencji(LicencjaFirmy licencja) =>
        licencja.Stanowiska > 0
            ? $"Stanowiska licencji: {licencja.Zajete} z {licencja.Stanowiska} zajęte"
            : "Stanowiska licencji: bez limitu";

    /// <summary>
    /// Zdanie o tym komputerze w panelu pracownika; na serwerze terminali także o
    /// innych osobach.
    /// </summary>
    public static string OpisTegoKomputeraPracownika(bool serwerTerminali) =>
        (serwerTerminali ? "Na tym serwerze pracują też inne osoby, każda na swoim stanowisku. " : string.Empty)
        + "Twoje stanowisko zwalnia Pridefen na prośbę właściciela konta firmy, gdy przenosisz się na inny komputer.";

    /// <summary>Pusta lista licencji pracownika.</summary>
    public static string OpisBrakuLicencjiPracownika(string nazwaFirmy) =>
        "Licencje pojawią się tutaj same, gdy właściciel konta firmy" +
        (string.IsNullOrWhiteSpace(nazwaFirmy) ? string.Empty : $" {nazwaFirmy.Trim()}") +
        " Ci je przypisze.";

    /// <summary>
    /// Komunikat po zmianie hasła; wspomina o wylogowaniu innych komputerów, gdy jakieś były.
    /// </summary>
    public static string PoZmianieHasla(int wylogowane) =>
        wylogowane > 0
            ? "Hasło zmienione. Inne komputery wylogowane."
            : "Hasło zmienione.";

    /// <summary>
    /// Opis konta: właściciel z adresem e-mail albo konto pracownika z nazwą firmy.
    /// </summary>
    public static string OpisKonta(string email, bool pracownik, string nazwaFirmy)
    {
        // For the owner, the trimmed email is shown when it is present; a blank email gives the
        // bare role.
        if (!pracownik)
        {
            return string.IsNullOrWhiteSpace(email)
                ? "właściciel konta" : $"{email.Trim()}, właściciel konta";
        }
        // For an employee, the company name is added when present. The email argument is not used
        // for employees.
        return "konto pracownika" + (string.IsNullOrWhiteSpace(nazwaFirmy) ? string.Empty : $" {nazwaFirmy.Trim()}");
    }

    /// <summary>Kroki pod pustą listą.</summary>
    public static readonly IReadOnlyList<string> KrokiPustejListy = new[]
    {
        "Wpisujesz e-mail pracownika i zaznaczasz licencje.",
        "Pracownik dostaje link ważny 7 dni i sam ustawia hasło.",
        "W programie loguje się tym kontem i klika „Aktywuj ten komputer”. Klucza licencji nie potrzebuje.",
        "Usunięcie konta odcina pracownika od razu. Jego stanowiska zwalnia Pridefen po akceptacji prośby.",
    };
}
