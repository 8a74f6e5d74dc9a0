using System;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Sfera.Repositories;

/// <summary>
/// Błąd pojedynczego kroku wywołania Sfery - niesie nazwę kroku i HRESULT przyczyny.
/// </summary>
public sealed class BladKrokuSferyException : Exception
{
    public BladKrokuSferyException(string krok, Exception przyczyna)
        : base(przyczyna?.Message, przyczyna)
    {
        Krok = krok;

        if (przyczyna is not null)
        {
            // Copies the HRESULT of the cause so Opakuj can classify a step error by the code of
            // the underlying COM error.
            HResult = przyczyna.HResult;
        }
    }

    public string Krok { get; }
}

/// <summary>
/// Tłumaczenie błędów Sfery na komunikat zrozumiały dla konsultanta i na raport.
/// </summary>
/// <remarks>
/// Znane kody dostają konkretną wskazówkę; dla pozostałych wskazówka podpowiada
/// ręczny zapis w Subiekcie, który pokazuje pełną treść walidacji.
/// </remarks>
public static class BledySfery
{
    /// <summary>Walidacja kartoteki przy zapisie.</summary>
    private const uint WalidacjaKartoteki = 0x800414C0;

    /// <summary>Rekord nieaktywny - składnik GT nie przyjmuje zmiany.</summary>
    private const uint Nieaktywna = 0x80040F19;

    /// <summary>Brak bieżącego rekordu - niekompletna kartoteka.</summary>
    private const uint BrakBiezacegoRekordu = 0x80040F2F;

    /// <summary>E_NOTIMPL - składowa obiektu nie jest zaimplementowana.</summary>
    private const uint NieZaimplementowane = 0x80004001;

    /// <summary>DISP_E_MEMBERNOTFOUND - brak składowej.</summary>
    private const uint BrakSkladowej = 0x80020003;

    /// <summary>
    /// E_NOINTERFACE: the object does not expose the requested interface.
    /// </summary>
    private const uint BrakInterfejsu = 0x80004002;

    /// <summary>E_INVALIDARG - Sfera odrzuciła przekazaną wartość.</summary>
    private const uint NiepoprawnyArgument = 0x80070057;

    /// <summary>RPC_E_DISCONNECTED - połączenie z aplikacją zerwane.</summary>
    private const uint PolaczenieZerwane = 0x80010108;

    /// <summary>
    /// Serwer RPC niedostępny - ta sama rodzina braku łącza.
    /// </summary>
    private const uint SerwerNiedostepny = 0x800706BA;

    /// <summary>
    /// Czy wyjątek pochodzi z wywołania COM Sfery albo z jej kroku.
    /// </summary>
    public static bool ZeSfery(Exception ex) => ex is System.Runtime.InteropServices.COMException or BladKrokuSferyException;

    /// <summary>Opakowuje wyjątek spod Sfery w jeden komunikat o rekordzie.</summary>
    /// <param name="dopisek">
    /// Dodatkowa informacja dopisywana do treści komunikatu Sfery.
    /// </param>
    public static Exception Opakuj(Exception ex, string rzecz, int id, string? dopisek = null, LiniaErp linia = LiniaErp.Nieznana)
    {
        if (ex is null)
        {
            throw new ArgumentNullException(nameof(ex));
        }

        // The HRESULT is negative as an int; reinterpreting it as uint lets it be compared with
        // the hex constants, e.g. -2147467263 -> 0x80004001.
        var kod = unchecked((uint)ex.HResult);

        var kropka = ex is BladKrokuSferyException krokowy ? krokowy.Krok : null;
        var komunikat = (ex.Message ?? string.Empty).Trim();

        if (!string.IsNullOrWhiteSpace(dopisek))
        {
            komunikat = (komunikat + " " + dopisek.Trim()).Trim();
        }

        // The text check also catches an inactive-record refusal whose code is different, as long
        // as its message contains the stem.
        if (kod == Nieaktywna || Zawiera(komunikat, "nieaktywn"))
        {
            // An already inactive record is not treated as a write error; the caller gets a
            // separate type meaning the target state is already reached.
            return new StanJuzOsiagnietyException(rzecz, id, komunikat);
        }

        return new ZapisSferyException(rzecz, id, kod, kropka, komunikat, Wskazowka(kod, komunikat, kropka, linia), linia);
    }

    /// <summary>
    /// Kod „składowa niezaimplementowana”, brak składowej albo brak interfejsu -
    /// ponowienie uruchomienia niczego nie zmieni.
    /// </summary>
    public static bool BrakObslugiWSferze(uint kod) =>
        kod == NieZaimplementowane || kod == BrakSkladowej || kod == BrakInterfejsu;

    /// <summary>Nazwa produktu odmieniona per domenę.</summary>
    internal static string Produkt(LiniaErp linia) => linia == LiniaErp.Navireo ? "Navireo" : "GT";

    /// <summary>
    /// Wskazówka dla konsultanta według kodu i treści błędu.
    /// </summary>
    private static string Wskazowka(uint kod, string komunikat, string? krok, LiniaErp linia)
    {
        // Checked first: for these codes retrying or editing data does not help, whatever the
        // message says.
        if (BrakObslugiWSferze(kod))
        {
            return $"Sfera odmówiła wykonania tego wywołania (kod „nie zaimplementowano”) - to nie jest błąd danych ani ustawień, więc w kartotece nie ma czego poprawiać i nie ma sensu powtarzać uruchomienia. Ta składowa Sfery nie działa w tej wersji programu{(linia == LiniaErp.Navireo ? " - podmiot pracuje na Navireo, a ten zapis jest zbudowany na Sferze Subiekta GT, która deklaruje więcej składowych, niż Navireo realizuje." : ".")} Przerwij uruchomienie i prześlij ten komunikat do PRIDEFEN razem z wersją programu - poprawka jest po naszej stronie.";
        }

        if (kod == NiepoprawnyArgument)
        {
            return $"Sfera odrzuciła wartość przekazaną w tym wywołaniu{(string.IsNullOrWhiteSpace(krok) ? string.Empty : $" (krok: {krok})")}. To błąd po naszej stronie albo skutek nietypowej konfiguracji podmiotu - prześlij komunikat do PRIDEFEN, danych nie ruszaj.";
        }

        if (kod == PolaczenieZerwane || kod == SerwerNiedostepny)
        {
            return "Połączenie z programem zostało zerwane w trakcie zapisu - najczęściej ktoś zamknął okno Subiekta albo sesja padła. Sprawdź w raporcie, które rekordy zdążyły się zapisać, i powtórz uruchomienie dla reszty.";
        }

        if (kod == WalidacjaKartoteki)
        {
            return "GT odrzucił zapis na własnej walidacji kartoteki. Przyczyna potwierdzona na bazie demo: NIP powtórzony na innej kartotece - GT sprawdza to przy każdym zapisie. Uporządkuj numery (kontrahenci.normalizuj-nip-regon, potem kontrahenci.uporzadkuj-powielone-nipy) i powtórz uruchomienie.";
        }

        // Both spellings are matched, with and without Polish diacritics, so either form of the
        // message is recognised.
        if (kod == BrakBiezacegoRekordu || Zawiera(komunikat, "brak bieżącego rekordu") || Zawiera(komunikat, "brak biezacego rekordu"))
        {
            return "Kartoteka nie ma kompletu wierszy, których GT oczekuje przy zapisie (na bazie demo brakowało adresu korespondencyjnego i osoby kontaktowej). Tak wyglądają kartoteki wstawione z pominięciem GT - importem albo SQL-em. Otwórz ją w Subiekcie, uzupełnij i zapisz ręcznie, potem powtórz uruchomienie.";
        }

        return "Sfera nie podała opisu tego błędu. Otwórz tę kartotekę w Subiekcie i zapisz ręcznie - GT pokaże pełną treść walidacji w oknie, a Sfera przekazuje sam kod.";
    }

    private static bool Zawiera(string tekst, string fragment) =>
        !string.IsNullOrEmpty(tekst) && tekst.IndexOf(fragment, StringComparison.CurrentCultureIgnoreCase) >= 0;

    /// <summary>Kod HRESULT w zapisie szesnastkowym.</summary>
    public static string Kod(uint kod) => $"0x{kod:X8}";
}

/// <summary>
/// Wyjątek zapisu, który Sfera odrzuciła - niesie kod, krok, treść Sfery i wskazówkę
/// w osobnych polach.
/// </summary>
public sealed class ZapisSferyException : InvalidOperationException
{
    internal ZapisSferyException(string rzecz, int id, uint kod, string? krok, string komunikatSfery, string wskazowka, LiniaErp linia)
        : base(Zloz(rzecz, id, kod, krok, komunikatSfery, wskazowka, linia))
    {
        Id = id;
        KodHresult = kod;
        Krok = krok;
        KomunikatSfery = komunikatSfery;
        Wskazowka = wskazowka;
    }

    public int Id { get; }

    public uint KodHresult { get; }

    /// <summary>Krok zapisu Sfery, który odrzucił wywołanie.</summary>
    public string? Krok { get; }

    /// <summary>Treść komunikatu Sfery.</summary>
    public string KomunikatSfery { get; }

    /// <summary>Co konsultant ma zrobić.</summary>
    public string Wskazowka { get; }

    private static string Zloz(string rzecz, int id, uint kod, string? krok, string komunikatSfery, string wskazowka, LiniaErp linia)
    {
        // A message that only repeats the HRESULT, or the generic "not implemented" text, says
        // nothing beyond the code, so it is shown as having no description.
        var opis = BezOpisu(komunikatSfery) ? "bez opisu" : komunikatSfery.TrimEnd('.');
        var gdzie = string.IsNullOrWhiteSpace(krok) ? string.Empty : $" na kroku „{krok}”";
        return $"{rzecz} {id.ToString(System.Globalization.CultureInfo.InvariantCulture)}: {BledySfery.Produkt(linia)} odrzucił zapis{gdzie} ({BledySfery.Kod(kod)}, {opis}). {wskazowka}";
    }

    private static bool BezOpisu(string komunikatSfery) =>
        string.IsNullOrWhiteSpace(komunikatSfery) ||
        komunikatSfery.IndexOf("HRESULT", StringComparison.OrdinalIgnoreCase) >= 0 ||
        komunikatSfery.IndexOf("nie jest zaimplementowana", StringComparison.CurrentCultureIgnoreCase) >= 0;
}

/// <summary>
/// Rekord jest już w stanie docelowym (nieaktywny) - GT odmówił jego edycji.
/// </summary>
public sealed class StanJuzOsiagnietyException : InvalidOperationException
{
    internal StanJuzOsiagnietyException(string rzecz, int id, string komunikatSfery)
        : base($"{rzecz} {id.ToString(System.Globalization.CultureInfo.InvariantCulture)} jest już w stanie docelowym: {(string.IsNullOrWhiteSpace(komunikatSfery) ? "GT odmówił edycji" : komunikatSfery.TrimEnd('.'))}")
    {
        Id = id;
    }

    public int Id { get; }
}
