/*
 * Each public method checks the amount, takes the application object and the ERP line from the
 * session, and then does all of its COM work inside the delegate passed to sesja.NaWatkuStaAsync.
 * ZbudujSplate and ZbudujRozrachunek build a new document in one fixed order: create it, set the
 * date, copy the counterparty with PrzepiszPodmiot, then set the amount, number and issuer. The
 * writing methods and the Proba… methods share these builders; the Proba… methods close the
 * document instead of saving it. If a new document was saved and the next link or save step fails,
 * WycofajDokument deletes it and adds its result to the error message. The document objects are
 * released in finally blocks.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using InsERT;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Sfera.Repositories;

/// <summary>
/// Zapisy rozrachunków przez Sferę GT:
///
/// • spłata wystawiana na rozrachunek i rozliczana z nim (także domknięcie
///   reszty groszowej),
/// • rozrachunek dopisywany pod spłatę, która go nie ma, i rozliczany z nią,
/// • kompensata należności ze zobowiązaniem.
///
/// Metody „Proba…” budują dokument bez zapisu i tylko opisują wynik.
/// </summary>
public sealed class RozrachunkiSfera : IRozrachunkiSfera
{
    // E_INVALIDARG (0x80070057) — HRESULT, którym obiekt COM sygnalizuje złą wartość
    // argumentu (np. niewłaściwy typ). Rzucany jako COMException, stąd właściwość HResult.
    private const int E_INVALIDARG = unchecked((int)0x80070057);

    // Numer nadawany rozrachunkowi dopisanemu pod spłatę.
    private const string NumerDopisanegoRozrachunku = "Rozliczenie przed migracją";

    /// <summary>
    /// Delegates to RozliczSplataAsync with today's date and a fixed title, so it follows the same
    /// validation, rollback and result rules.
    /// </summary>
    public Task<string> ZamknijResztaAsync(
        ISferaSession sesja, int finId, decimal kwota, RodzajRozrachunku rodzaj,
        CancellationToken ct)
    {
        // Reszta groszowa domykana spłatą z dzisiejszą datą.
        return RozliczSplataAsync(sesja, finId, kwota, rodzaj, DateTime.Today,
            $"Domknięcie reszty groszowej rozrachunku {finId}", ct);
    }

    // Spłata tworzona przez FinManager.DodajSplate i powiązana z rozrachunkiem przez
    // Rozliczenia.Rozlicz. Podmiot rozrachunku jest przepisywany na spłatę.

    public Task<string> RozliczSplataAsync(
        ISferaSession sesja, int finId, decimal kwota, RodzajRozrachunku rodzaj,
        DateTime data, string tytulem, CancellationToken ct)
    {
        // Zero and negative amounts are both rejected. The method is not async, so this exception
        // reaches the caller directly instead of being stored in the returned task.
        if (kwota <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(kwota), "Kwota dopłaty musi być dodatnia.");
        }

        // Both values are taken before the delegate runs. A null session or a session that is not
        // SferaSession makes Aplikacja throw synchronously here.
        var aplikacja = SferaDostep.Aplikacja(sesja);
        var linia = SferaDostep.Linia(sesja);

        return sesja.NaWatkuStaAsync<string>(() =>
        {
            // zapisana is true only between saving the payment and saving the debt after linking.
            // That is the window in which a stored payment exists without its link, and only then
            // does a failure delete it.
            FinDokument? dlug = null;
            FinDokument? splata = null;
            var zapisana = false;
            try
            {
                // A null result from WczytajDokument becomes an InvalidOperationException naming
                // finId.
                dlug = KrokSfery.Daj("wczytanie rozrachunku",
                    () => aplikacja.Fin.WczytajDokument(finId))
                    ?? throw new InvalidOperationException(
                        $"Sfera nie wczytała rozrachunku {finId}.");

                // Stan liczony przez GT przed zmianą — trafia do wyniku zadania.
                var saldoPrzed = KrokSfery.Daj("odczyt kwoty pozostałej rozrachunku",
                    () => SferaDostep.Kwota(dlug.WartoscBiezaca));

                // The payment is built fully, including counterparty, amount, number and issuer,
                // before anything is stored.
                splata = ZbudujSplate(aplikacja, dlug, kwota, rodzaj, data, tytulem);

                // The payment is saved before Rozlicz, and the link then runs against the stored
                // payment.
                KrokSfery.Zrob("zapis dokumentu spłaty", splata.Zapisz);
                zapisana = true;

                var numer = KrokSfery.Daj("odczyt numeru spłaty", () => splata.NumerPelny);

                // Rozlicz is called on the debt's collection with the payment and the full kwota.
                // Only the debt is saved afterwards.
                KrokSfery.Zrob("powiązanie spłaty z rozrachunkiem (Rozliczenia.Rozlicz)",
                    () => dlug.Rozliczenia.Rozlicz(splata, kwota));

                KrokSfery.Zrob("zapis rozrachunku po rozliczeniu", dlug.Zapisz);
                // Once the debt is saved, the pair is consistent, so a later failure must not
                // delete the payment.
                zapisana = false;

                // Example: a remaining value of 123.4 and number "KP 7" give "WartoscBiezaca przed
                // rozliczeniem = 123.40, wystawiona spłata KP 7". The invariant culture keeps the
                // dot as the decimal separator.
                var wynik = $"WartoscBiezaca przed rozliczeniem = " +
                    $"{saldoPrzed.ToString("0.00", CultureInfo.InvariantCulture)}";
                // An empty or whitespace number is left out of the result instead of producing a
                // dangling label.
                if (!string.IsNullOrWhiteSpace(numer))
                {
                    wynik += $", wystawiona spłata {numer}";
                }
                return wynik;
            }
            catch (Exception ex)
                when (BledySfery.ZeSfery(ex))
            {
                // The rollback runs before the exception is classified, so both the busy-record
                // error and the wrapped error carry its result.
                var stan = WycofajDokument(splata, zapisana, "spłata", "zapłata bez rozrachunku");
                // Zajety only matches substrings of the message. A match turns the failure into
                // KartotekaZajetaException for this finId.
                if (SferaDostep.Zajety(ex))
                {
                    throw new KartotekaZajetaException(finId, ex.Message + stan);
                }
                // The line from the session is passed so the wrapper can describe the error for
                // this ERP line.
                throw BledySfery.Opakuj(ex, "Rozrachunek", finId, stan, linia);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Błąd spoza Sfery — dokument może stać zapisany, więc go wycofujemy.
                // Przy anulowaniu nie wycofujemy.
                var stan = WycofajDokument(splata, zapisana, "spłata", "zapłata bez rozrachunku");
                // If nothing needed deleting or the deletion worked, the original exception is
                // rethrown with its stack. Otherwise the rollback text is added and the original
                // becomes the inner exception.
                if (stan.Length == 0) throw;
                throw new InvalidOperationException(ex.Message + stan, ex);
            }
            finally
            {
                // The payment is released before the debt. Zwolnij ignores null, so this also
                // holds when loading or building stopped early.
                SferaDostep.Zwolnij(splata);
                SferaDostep.Zwolnij(dlug);
            }
        }, ct);
    }

    // Przepisuje podmiot dokumentu źródłowego na docelowy i sprawdza, czy Sfera
    // go przyjęła.
    private static void PrzepiszPodmiot(FinDokument zrodlo, FinDokument cel, string nazwaCelu)
    {
        // Liczba turns a null id into 0. A document with no counterparty therefore returns here
        // and leaves the target without one.
        var id = KrokSfery.Daj("odczyt podmiotu dokumentu źródłowego",
            () => SferaDostep.Liczba(zrodlo.ObiektPowiazanyId));
        if (id <= 0)
        {
            return;
        }

        var typ = KrokSfery.Daj("odczyt typu podmiotu dokumentu źródłowego",
            () => zrodlo.ObiektPowiazanyTyp);
        // A type value outside DokFinObiektTypEnum is not passed to ObiektPowiazanyWstaw. The
        // target again stays without a counterparty.
        if (!Enum.IsDefined(typeof(DokFinObiektTypEnum), typ))
        {
            return;
        }

        // Only an E_INVALIDARG failure is translated here. Other step failures pass through
        // unchanged.
        try
        {
            KrokSfery.Zrob($"przepisanie podmiotu na {nazwaCelu} (ObiektPowiazanyWstaw)",
                () => cel.ObiektPowiazanyWstaw(typ, id));
        }
        catch (BladKrokuSferyException bladWstawienia) when (bladWstawienia.HResult == E_INVALIDARG)
        {
            // Zablokowana kartoteka kontrahenta: wstawienie podmiotu kończy się
            // odmową z HRESULT -2147024809.
            throw new InvalidOperationException(
                $"Sfera nie przyjęła kontrahenta (id {id}) na {nazwaCelu} " +
                $"({bladWstawienia.Message.Trim()}). Najczęstsza przyczyna: kartoteka " +
                "kontrahenta jest zablokowana - odblokuj ją w Subiekcie i powtórz analizę. " +
                "Dokument nie powstał.", bladWstawienia);
        }

        // The id is read back because the insert call can return normally without storing the
        // counterparty. Example: id 15 read back as 0 throws with both values in the message.
        var jest = KrokSfery.Daj("sprawdzenie podmiotu na " + nazwaCelu,
            () => SferaDostep.Liczba(cel.ObiektPowiazanyId));
        if (jest != id)
        {
            throw new InvalidOperationException(
                $"Sfera nie przepisała podmiotu na {nazwaCelu}: " +
                $"ObiektPowiazanyWstaw({(int)typ}, {id}) zostawiło ObiektPowiazanyId = {jest}. " +
                "Bez podmiotu GT zapisałby dokument bez danych kontrahenta, więc zadanie go nie wystawia.");
        }
    }

    // Wycofanie dokumentu zapisanego przed błędem kroku kolejnego. Zwraca doklejany
    // do komunikatu fragment o nieudanym wycofaniu; pusty, gdy dokument nie był
    // zapisany albo dał się usunąć.
    private static string WycofajDokument(FinDokument? dokument, bool zapisany,
        string nazwa, string skutek)
    {
        // Nothing is deleted unless the caller marked the document as saved, so documents that
        // were only built are never removed here.
        if (!zapisany || dokument is null)
        {
            return string.Empty;
        }

        // The number is read in its own try, so failing to read it neither blocks the deletion nor
        // hides the deletion error. An empty number is shown as "(bez numeru)".
        var numer = string.Empty;
        try { numer = dokument.NumerPelny; } catch { }

        try
        {
            dokument.Usun(false);
            return string.Empty;
        }
        catch (Exception ex)
        {
            // The returned text starts with a space because callers append it directly to another
            // message.
            return $" Dokument {(string.IsNullOrWhiteSpace(numer) ? "(bez numeru)" : numer)} " +
                $"({nazwa}) zapisał się przed błędem i nie dał się wycofać ({ex.Message}) - " +
                $"usuń go ręcznie w GT, inaczej zostanie jako {skutek}.";
        }
    }

    /// <summary>
    /// This dry run follows RozliczSplataAsync up to building the payment. It then reports what
    /// would be issued, and nothing is saved or linked.
    /// </summary>
    public Task<string> ProbaRozliczeniaAsync(
        ISferaSession sesja, int finId, decimal kwota, RodzajRozrachunku rodzaj,
        DateTime data, string tytulem, CancellationToken ct)
    {
        if (kwota <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(kwota), "Kwota dopłaty musi być dodatnia.");
        }

        var aplikacja = SferaDostep.Aplikacja(sesja);
        var linia = SferaDostep.Linia(sesja);

        return sesja.NaWatkuStaAsync<string>(() =>
        {
            FinDokument? dlug = null;
            FinDokument? splata = null;
            try
            {
                dlug = KrokSfery.Daj("wczytanie rozrachunku",
                    () => aplikacja.Fin.WczytajDokument(finId))
                    ?? throw new InvalidOperationException(
                        $"Sfera nie wczytała rozrachunku {finId}.");

                var saldo = KrokSfery.Daj("odczyt kwoty pozostałej rozrachunku",
                    () => SferaDostep.Kwota(dlug.WartoscBiezaca));
                // Unlike the writing method, the dry run compares the amount with the debt's
                // current remaining value. Example: remaining 50.00 and kwota 50.01 throw, while
                // 50.00 passes.
                if (kwota > saldo)
                {
                    throw new InvalidOperationException(
                        $"Do rozliczenia zostało {saldo.ToString("0.00", CultureInfo.InvariantCulture)}, " +
                        $"a zadanie chce wystawić spłatę na {kwota.ToString("0.00", CultureInfo.InvariantCulture)} " +
                        "— stan zmienił się po analizie.");
                }

                splata = ZbudujSplate(aplikacja, dlug, kwota, rodzaj, data, tytulem);

                // Bez podmiotu GT zapisałby spłatę bez danych kontrahenta.
                var spId = KrokSfery.Daj("sprawdzenie podmiotu na spłacie",
                    () => SferaDostep.Liczba(splata.ObiektPowiazanyId));

                // The date is printed as yyyy-MM-dd in the invariant culture. The counterparty
                // note depends only on whether the built payment got a positive subject id.
                return $"spłata na {kwota.ToString("0.00", CultureInfo.InvariantCulture)} z datą " +
                    $"{data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}" +
                    (spId > 0 ? ", z danymi kontrahenta" :
                        ", BEZ danych kontrahenta — GT zapisałby ją jako spłatę bez danych kontrahenta") +
                    " (próba, nic nie zapisano)";
            }
            catch (Exception ex)
                when (BledySfery.ZeSfery(ex))
            {
                if (SferaDostep.Zajety(ex))
                {
                    throw new KartotekaZajetaException(finId, ex.Message);
                }
                // Nothing was saved, so no rollback text is passed to the wrapper.
                throw BledySfery.Opakuj(ex, "Rozrachunek", finId, null, linia);
            }
            finally
            {
                // The built, unsaved payment is closed before its COM object is released, on
                // success and on failure alike.
                ZamknijBezZapisu(splata);
                SferaDostep.Zwolnij(splata);
                SferaDostep.Zwolnij(dlug);
            }
        }, ct);
    }

    /// <summary>
    /// A receivable (Naleznosc) gets a payment of type DodajRozrDotZap. Any other kind gets
    /// DodajRozrDotWyp.
    /// </summary>
    private static FinDokument ZbudujSplate(
        IAplikacjaHandlowa aplikacja, FinDokument dlug, decimal kwota,
        RodzajRozrachunku rodzaj, DateTime data, string tytulem)
    {
        var typSplaty = rodzaj == RodzajRozrachunku.Naleznosc
            ? DokFinTypEnum.gtaFinManagerDodajRozrDotZap
            : DokFinTypEnum.gtaFinManagerDodajRozrDotWyp;

        var splata = KrokSfery.Daj("utworzenie dokumentu spłaty (FinManager.DodajSplate)",
            () => aplikacja.Fin.DodajSplate(typSplaty));
        // The date is set before PrzepiszPodmiot, and the comment below fixes the order of the
        // remaining properties.
        KrokSfery.Zrob("ustawienie daty spłaty", () => splata.Data = data);

        // Podmiot przed kwotą i numerem.
        PrzepiszPodmiot(dlug, splata, nazwaCelu: "spłatę");

        KrokSfery.Zrob("ustawienie kwoty spłaty (WartoscPoczatkowaWaluta)",
            () => splata.WartoscPoczatkowaWaluta = kwota);
        KrokSfery.Zrob("ustawienie tytułu spłaty", () => splata.Tytulem = tytulem);

        // Spłata dostaje numer rozrachunku, który spłaca.
        var numerDlugu = KrokSfery.Daj("odczyt numeru rozrachunku", () => dlug.NumerPelny);
        // The payment takes over the debt's full number unchanged.
        KrokSfery.Zrob("ustawienie numeru spłaty", () => splata.NumerPelny = numerDlugu);

        UstawWystawil(aplikacja, splata, "spłatę");
        return splata;
    }

    /// <summary>
    /// A null document means building failed before creation, so there is nothing to close.
    /// </summary>
    private static void ZamknijBezZapisu(FinDokument? dokument)
    {
        if (dokument is null)
        {
            return;
        }
        KrokSfery.Sprobuj("zamknięcie dokumentu próby", () => dokument.Zamknij());
    }

    /// <summary>
    /// This works in the opposite direction to RozliczSplataAsync. It loads an existing payment,
    /// creates and saves a new debt document for it, then links the payment to that debt.
    /// </summary>
    public Task<string> UzupelnijRozrachunekAsync(
        ISferaSession sesja, int finIdSplaty, decimal kwota, RodzajRozrachunku rodzaj,
        DateTime data, string tytulem, CancellationToken ct)
    {
        if (kwota <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(kwota), "Kwota rozrachunku musi być dodatnia.");
        }

        var aplikacja = SferaDostep.Aplikacja(sesja);
        var linia = SferaDostep.Linia(sesja);
        // The name depends only on rodzaj. It is computed once and used in the result, the
        // rollback text and the error messages.
        var nazwa = NazwaRozrachunku(rodzaj);

        return sesja.NaWatkuStaAsync<string>(() =>
        {
            FinDokument? splata = null;
            FinDokument? dlug = null;
            var zapisany = false;
            try
            {
                // WczytajSplate rejects a payment whose side does not match rodzaj. At that point
                // dlug is still null, so the rollback has nothing to delete.
                splata = WczytajSplate(aplikacja, finIdSplaty, rodzaj);

                var saldoPrzed = KrokSfery.Daj("odczyt kwoty nierozliczonej spłaty",
                    () => SferaDostep.Kwota(splata.WartoscBiezaca));

                // The new debt copies the payment's counterparty and uses data as both its date
                // and its payment term.
                dlug = ZbudujRozrachunek(aplikacja, splata, kwota, rodzaj, data);

                KrokSfery.Zrob("zapis dopisanego rozrachunku", dlug.Zapisz);
                zapisany = true;

                var numer = KrokSfery.Daj("odczyt numeru rozrachunku", () => dlug.NumerPelny);

                KrokSfery.Zrob("powiązanie spłaty z dopisanym rozrachunkiem (Rozliczenia.Rozlicz)",
                    () => splata.Rozliczenia.Rozlicz(dlug, kwota));

                KrokSfery.Zrob("zapis spłaty po rozliczeniu", splata.Zapisz);
                // After the payment is saved, the new debt is linked, so it is no longer deleted
                // on a later failure.
                zapisany = false;

                var wynik = $"WartoscBiezaca spłaty przed rozliczeniem = " +
                    $"{saldoPrzed.ToString("0.00", CultureInfo.InvariantCulture)}";
                if (!string.IsNullOrWhiteSpace(numer))
                {
                    wynik += $", wystawiona {nazwa} {numer}";
                }
                return wynik;
            }
            catch (Exception ex)
                when (BledySfery.ZeSfery(ex))
            {
                var stan = WycofajDokument(dlug, zapisany, nazwa, "rozrachunek bez zapłaty");
                if (SferaDostep.Zajety(ex))
                {
                    throw new KartotekaZajetaException(finIdSplaty, ex.Message + stan);
                }
                throw BledySfery.Opakuj(ex, "Rozrachunek", finIdSplaty, stan, linia);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Błąd spoza Sfery — rozrachunek może stać zapisany, więc go
                // wycofujemy, inaczej zostanie bez rozliczenia ze spłatą.
                var stan = WycofajDokument(dlug, zapisany, nazwa, "rozrachunek bez zapłaty");
                if (stan.Length == 0) throw;
                throw new InvalidOperationException(ex.Message + stan, ex);
            }
            finally
            {
                SferaDostep.Zwolnij(dlug);
                SferaDostep.Zwolnij(splata);
            }
        }, ct);
    }

    /// <summary>
    /// This dry run of UzupelnijRozrachunekAsync checks the payment's side and its remaining value.
    /// It then builds the debt and closes it without saving.
    /// </summary>
    public Task<string> ProbaUzupelnieniaAsync(
        ISferaSession sesja, int finIdSplaty, decimal kwota, RodzajRozrachunku rodzaj,
        DateTime data, string tytulem, CancellationToken ct)
    {
        if (kwota <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(kwota), "Kwota rozrachunku musi być dodatnia.");
        }

        var aplikacja = SferaDostep.Aplikacja(sesja);
        var linia = SferaDostep.Linia(sesja);
        var nazwa = NazwaRozrachunku(rodzaj);

        return sesja.NaWatkuStaAsync<string>(() =>
        {
            FinDokument? splata = null;
            FinDokument? dlug = null;
            try
            {
                splata = WczytajSplate(aplikacja, finIdSplaty, rodzaj);

                var saldo = KrokSfery.Daj("odczyt kwoty nierozliczonej spłaty",
                    () => SferaDostep.Kwota(splata.WartoscBiezaca));
                // Example: 30.00 left on the payment and kwota 30.01 throw. Equal values are
                // accepted.
                if (kwota > saldo)
                {
                    throw new InvalidOperationException(
                        $"Na spłacie zostało do rozliczenia {saldo.ToString("0.00", CultureInfo.InvariantCulture)}, " +
                        $"a zadanie chce dopisać {nazwa} na {kwota.ToString("0.00", CultureInfo.InvariantCulture)} " +
                        "- stan zmienił się po analizie.");
                }

                dlug = ZbudujRozrachunek(aplikacja, splata, kwota, rodzaj, data);

                // A positive subject id means PrzepiszPodmiot managed to copy the counterparty
                // from the payment.
                var dlugId = KrokSfery.Daj("sprawdzenie podmiotu na rozrachunku",
                    () => SferaDostep.Liczba(dlug.ObiektPowiazanyId));

                return $"{nazwa} na {kwota.ToString("0.00", CultureInfo.InvariantCulture)} z datą " +
                    $"{data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}" +
                    (dlugId > 0 ? ", z danymi kontrahenta" :
                        ", BEZ danych kontrahenta - GT zapisałby rozrachunek bez danych kontrahenta") +
                    " (próba, nic nie zapisano)";
            }
            catch (Exception ex)
                when (BledySfery.ZeSfery(ex))
            {
                // The busy-record error is reported under the payment's id, because this operation
                // starts from the payment.
                if (SferaDostep.Zajety(ex))
                {
                    throw new KartotekaZajetaException(finIdSplaty, ex.Message);
                }
                throw BledySfery.Opakuj(ex, "Rozrachunek", finIdSplaty, null, linia);
            }
            finally
            {
                // Only the built debt is closed. The loaded payment is only released.
                ZamknijBezZapisu(dlug);
                SferaDostep.Zwolnij(dlug);
                SferaDostep.Zwolnij(splata);
            }
        }, ct);
    }

    /// <summary>
    /// The payment is returned only if its type maps to the same side as rodzaj. On a mismatch it
    /// is released here, because the caller's variable is never assigned and its finally block
    /// could not release it.
    /// </summary>
    private static FinDokument WczytajSplate(
        IAplikacjaHandlowa aplikacja, int finIdSplaty, RodzajRozrachunku rodzaj)
    {
        var splata = KrokSfery.Daj("wczytanie spłaty",
            () => aplikacja.Fin.WczytajDokument(finIdSplaty))
            ?? throw new InvalidOperationException(
                $"Sfera nie wczytała spłaty {finIdSplaty}.");

        // Rodzaj rozrachunku musi odpowiadać stronie zapłaty wynikającej z typu
        // dokumentu.
        var typSplaty = KrokSfery.Daj("odczyt typu spłaty", () => splata.Typ);
        // StronaZaplaty returns null for any other type, and null never equals rodzaj, so such
        // documents are rejected as well.
        if (StronaZaplaty(typSplaty) != rodzaj)
        {
            SferaDostep.Zwolnij(splata);
            throw new InvalidOperationException(
                $"Dokument {finIdSplaty} ma typ {(int)typSplaty}, a zadanie spodziewało się " +
                "zapłaty po stronie: " + NazwaRozrachunku(rodzaj) +
                " - dopisanie mu rozrachunku połączyłoby strony w poprzek. Powtórz analizę.");
        }

        return splata;
    }

    // Strona zapłaty z typu dokumentu finansowego; null dla pozostałych typów.
    private static RodzajRozrachunku? StronaZaplaty(DokFinTypEnum typ)
    {
        // Cash receipts (KP), bank receipts (BP) and DodajRozrDotZap payments count as the
        // receivable side. KW, BR and DodajRozrDotWyp count as the payable side.
        return typ switch
        {
            DokFinTypEnum.gtaDokFinKP or
            DokFinTypEnum.gtaDokFinBP or
            DokFinTypEnum.gtaFinManagerDodajRozrDotZap => RodzajRozrachunku.Naleznosc,
            DokFinTypEnum.gtaDokFinKW or
            DokFinTypEnum.gtaDokFinBR or
            DokFinTypEnum.gtaFinManagerDodajRozrDotWyp => RodzajRozrachunku.Zobowiazanie,
            _ => null,
        };
    }

    /// <summary>
    /// A receivable gets type DodajRozrZap. Any other kind gets DodajRozrWyp, mirroring the payment
    /// types chosen in ZbudujSplate.
    /// </summary>
    private static FinDokument ZbudujRozrachunek(
        IAplikacjaHandlowa aplikacja, FinDokument splata, decimal kwota,
        RodzajRozrachunku rodzaj, DateTime data)
    {
        var typRozrachunku = rodzaj == RodzajRozrachunku.Naleznosc
            ? DokFinTypEnum.gtaFinManagerDodajRozrZap
            : DokFinTypEnum.gtaFinManagerDodajRozrWyp;

        var dlug = KrokSfery.Daj("utworzenie rozrachunku (FinManager.DodajRozrachunek)",
            () => aplikacja.Fin.DodajRozrachunek(typRozrachunku));
        KrokSfery.Zrob("ustawienie daty rozrachunku", () => dlug.Data = data);
        // The payment term equals the document date, so the added debt is due on the day it is
        // issued.
        KrokSfery.Zrob("ustawienie terminu płatności rozrachunku", () => dlug.TerminPlatnosci = data);

        // Jak dla spłaty: podmiot przed kwotą i numerem.
        PrzepiszPodmiot(splata, dlug, nazwaCelu: "rozrachunek");

        KrokSfery.Zrob("ustawienie kwoty rozrachunku (WartoscPoczatkowaWaluta)",
            () => dlug.WartoscPoczatkowaWaluta = kwota);
        // Every added debt gets the same fixed number from NumerDopisanegoRozrachunku, not a
        // number derived from the payment.
        KrokSfery.Zrob("ustawienie numeru rozrachunku",
            () => dlug.NumerPelny = NumerDopisanegoRozrachunku);
        UstawWystawil(aplikacja, dlug, "rozrachunek");

        return dlug;
    }

    // Ustawia „Wystawił” na operatora sesji, o ile jest znany.
    private static void UstawWystawil(
        IAplikacjaHandlowa aplikacja, FinDokument dokument, string nazwaCelu)
    {
        // A null, empty or whitespace operator name leaves Wystawil with whatever value the new
        // document already had.
        var operatorGt = KrokSfery.Daj("odczyt operatora sesji", () => aplikacja.OperatorNazwa);
        if (string.IsNullOrWhiteSpace(operatorGt))
        {
            return;
        }
        KrokSfery.Zrob($"ustawienie „Wystawił” na {nazwaCelu}",
            () => dokument.Wystawil = operatorGt);
    }

    /// <summary>
    /// Any value other than Naleznosc is named "zobowiązanie".
    /// </summary>
    private static string NazwaRozrachunku(RodzajRozrachunku rodzaj)
        => rodzaj == RodzajRozrachunku.Naleznosc ? "należność" : "zobowiązanie";

    /// <summary>
    /// Offsets an existing receivable against an existing payable. No document is created, so there
    /// is no rollback path.
    /// </summary>
    public Task<string> KompensujAsync(
        ISferaSession sesja, int finIdNaleznosci, int finIdZobowiazania, decimal kwota,
        CancellationToken ct)
    {
        if (kwota <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(kwota), "Kwota kompensaty musi być dodatnia.");
        }

        var aplikacja = SferaDostep.Aplikacja(sesja);
        var linia = SferaDostep.Linia(sesja);

        return sesja.NaWatkuStaAsync<string>(() =>
        {
            FinDokument? naleznosc = null;
            FinDokument? zobowiazanie = null;
            try
            {
                // Both documents are loaded before the null check. If only one loads, the finally
                // block still releases it.
                naleznosc = KrokSfery.Daj("wczytanie należności",
                    () => aplikacja.Fin.WczytajDokument(finIdNaleznosci));
                zobowiazanie = KrokSfery.Daj("wczytanie zobowiązania",
                    () => aplikacja.Fin.WczytajDokument(finIdZobowiazania));
                if (naleznosc is null || zobowiazanie is null)
                {
                    throw new InvalidOperationException(
                        $"Sfera nie wczytała pary rozrachunków {finIdNaleznosci} / {finIdZobowiazania}.");
                }

                // The remaining values are read before Rozlicz, so the result shows the state
                // before the offset. Example: "Należność 10 = 200.00, zobowiązanie 11 = 150.00".
                var saldo = $"Należność {finIdNaleznosci} = " +
                    $"{KrokSfery.Daj("odczyt kwoty należności", () => SferaDostep.Kwota(naleznosc.WartoscBiezaca)).ToString("0.00", CultureInfo.InvariantCulture)}" +
                    $", zobowiązanie {finIdZobowiazania} = " +
                    $"{KrokSfery.Daj("odczyt kwoty zobowiązania", () => SferaDostep.Kwota(zobowiazanie.WartoscBiezaca)).ToString("0.00", CultureInfo.InvariantCulture)}";

                // The link is made from the receivable's side with the given amount, and only the
                // receivable is saved afterwards.
                KrokSfery.Zrob("powiązanie kompensaty (Rozliczenia.Rozlicz)",
                    () => naleznosc.Rozliczenia.Rozlicz(zobowiazanie, kwota));
                KrokSfery.Zrob("zapis należności po kompensacie", naleznosc.Zapisz);

                return saldo;
            }
            catch (Exception ex)
                when (BledySfery.ZeSfery(ex))
            {
                if (SferaDostep.Zajety(ex))
                {
                    // Errors from either document are reported under the receivable's id.
                    throw new KartotekaZajetaException(finIdNaleznosci, ex.Message);
                }
                throw BledySfery.Opakuj(ex, "Rozrachunek", finIdNaleznosci, null, linia);
            }
            finally
            {
                // The payable is released first, then the receivable. Null values are ignored.
                SferaDostep.Zwolnij(zobowiazanie);
                SferaDostep.Zwolnij(naleznosc);
            }
        }, ct);
    }
}
