/*
 * Closes an order document through Sfera on the session's STA thread. It loads the document, reads
 * its current status, writes a new status chosen from the closing mode, saves, and returns text
 * describing the status before the change. Each Sfera call runs through KrokSfery, so a failure
 * carries the step name. Sfera errors become KartotekaZajetaException when the record is busy, or
 * otherwise the exception built by BledySfery.Opakuj. The loaded object is released in finally
 * whether or not the save succeeded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using InsERT;

namespace Priretia.MigrationAssistant.Sfera.Repositories;

/// <summary>
/// Implementacja <see cref="IDokumentySfera"/> oparta o API Sfery.
/// </summary>
public sealed class DokumentySfera : IDokumentySfera
{
    private const int StatusZrealizowany = 8;

    private const int StatusPozostaleTryby = 2;

    /// <summary>
    /// Wczytuje dokument, ustawia jego status według trybu domknięcia i zapisuje go.
    /// Zwraca opis statusu sprzed zmiany.
    /// </summary>
    public Task<string> DomknijZamowienieAsync(
        ISferaSession sesja,
        int dokId,
        TrybDomkniecia tryb,
        CancellationToken ct)
    {
        var aplikacja = SferaDostep.Aplikacja(sesja);
        var linia = SferaDostep.Linia(sesja);

        return sesja.NaWatkuStaAsync(() =>
        {
            // Declared outside try so finally can release it; it stays null if loading throws.
            SuDokument? dokument = null;

            try
            {
                dokument = KrokSfery.Daj("wczytanie dokumentu", () =>
                    (SuDokument)aplikacja.Dokumenty.Wczytaj(dokId));

                if (dokument is null)
                {
                    // This exception is neither a COMException nor a BladKrokuSferyException, so
                    // the catch filter lets it through unwrapped.
                    throw new InvalidOperationException($"Sfera nie wczytała dokumentu {dokId}.");
                }

                // The status is read before it is overwritten, because the return value reports
                // the earlier state.
                var poprzedni = KrokSfery.Daj("odczyt statusu dokumentu", () =>
                    SferaDostep.Liczba(dokument.StatusDokumentu));

                // Only OznaczJakoZrealizowane gets StatusZrealizowany; every other mode writes
                // StatusPozostaleTryby.
                var nowy = tryb == TrybDomkniecia.OznaczJakoZrealizowane
                    ? StatusZrealizowany
                    : StatusPozostaleTryby;

                KrokSfery.Zrob("ustawienie statusu dokumentu", () => dokument.StatusDokumentu = nowy);
                KrokSfery.Zrob("zapis dokumentu", () => dokument.Zapisz());

                return $"StatusDokumentu przed zmianą = {poprzedni} ({Nazwa(poprzedni)})";
            }
            catch (Exception ex) when (BledySfery.ZeSfery(ex))
            {
                // The busy check runs first, so a document held by another session is reported
                // with its id instead of as a rejected write.
                if (SferaDostep.Zajety(ex))
                {
                    throw new KartotekaZajetaException(dokId, ex.Message);
                }

                // Opakuj can also return StanJuzOsiagnietyException when the code or message
                // points to an inactive record.
                throw BledySfery.Opakuj(ex, "Dokument", dokId, linia: linia);
            }
            finally
            {
                SferaDostep.Zwolnij(dokument);
            }
        }, ct);
    }

    /// <summary>
    /// Nazwa wartości statusu z enumeracji Sfery albo opis statusu nieznanego.
    /// </summary>
    private static string Nazwa(int status) =>
        Enum.IsDefined(typeof(SubiektDokumentStatusEnum), status)
            ? ((SubiektDokumentStatusEnum)status).ToString()
            : "status nieopisany w Sferze";
}
