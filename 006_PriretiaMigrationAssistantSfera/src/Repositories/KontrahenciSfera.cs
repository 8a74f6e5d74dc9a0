/*
 * Changes and describes contractor records through Sfera, with all work on the session's STA
 * thread. DezaktywujAsync checks the mode and flag name before anything runs. It then loads the
 * record, remembers whether it was active, switches activity off and/or sets a flag depending on
 * the mode, saves once, and returns the earlier active state. Its Sfera errors are translated as
 * in document closing, into a busy-record exception or the result of BledySfery.Opakuj.
 * OpisKartotekiAsync only reads the symbol and name. Both methods release the loaded record in
 * finally.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Sfera;
using InsERT;

namespace Priretia.MigrationAssistant.Sfera.Repositories;

/// <summary>
/// Implementacja <see cref="IKontrahenciSfera"/> oparta o API Sfery.
/// </summary>
public sealed class KontrahenciSfera : IKontrahenciSfera
{
    /// <summary>
    /// Written as the flag comment on every record this class flags, so flagged records share one
    /// fixed description.
    /// </summary>
    private const string KomentarzFlagi = "Asystent Migracji GT — porządkowanie przed migracją";

    /// <summary>
    /// <inheritdoc cref="IKontrahenciSfera.DezaktywujAsync"/>
    /// </summary>
    public Task<bool> DezaktywujAsync(
        ISferaSession sesja,
        int khId,
        TrybDezaktywacji tryb,
        string? nazwaFlagi,
        CancellationToken ct)
    {
        // Every mode except Dezaktywuj writes a flag name, so an empty or whitespace name is
        // rejected up front. The method is not async, so this ArgumentException reaches the caller
        // directly rather than through the task.
        if (tryb != TrybDezaktywacji.Dezaktywuj && string.IsNullOrWhiteSpace(nazwaFlagi))
        {
            throw new ArgumentException($"Tryb {tryb} wymaga nazwy flagi ze słownika GT.", nameof(nazwaFlagi));
        }

        var aplikacja = SferaDostep.Aplikacja(sesja);
        // Resolved on the calling thread before dispatch; Opakuj uses it to tailor the product
        // name and hint.
        var linia = SferaDostep.Linia(sesja);

        return sesja.NaWatkuStaAsync(() =>
        {
            Kontrahent? kartoteka = null;

            try
            {
                kartoteka = KrokSfery.Daj("wczytanie kartoteki kontrahenta", () =>
                    (Kontrahent)aplikacja.Kontrahenci.Wczytaj(khId));

                if (kartoteka is null)
                {
                    throw new InvalidOperationException($"Sfera nie wczytała kartoteki {khId.ToString(CultureInfo.InvariantCulture)}.");
                }

                // The activity state is captured before any change, so the caller learns whether
                // the record was active before this call.
                var bylaAktywna = KrokSfery.Daj("odczyt stanu aktywności", () =>
                    SferaDostep.Prawda(kartoteka.Aktywny));

                // The mode decides what is changed: Dezaktywuj only switches activity off,
                // TylkoNadajFlage only sets the flag, and any other mode does both.
                if (tryb != TrybDezaktywacji.TylkoNadajFlage)
                {
                    KrokSfery.Zrob("wyłączenie aktywności kartoteki", () => kartoteka.Aktywny = false);
                }

                if (tryb != TrybDezaktywacji.Dezaktywuj)
                {
                    // The null-forgiving operator relies on the check above, which guarantees a
                    // non-blank name in flagging modes; surrounding spaces are trimmed off.
                    KrokSfery.Zrob("nadanie flagi", () => kartoteka.FlagaNazwa = nazwaFlagi!.Trim());
                    KrokSfery.Zrob("opis flagi", () => kartoteka.FlagaKomentarz = KomentarzFlagi);
                }

                // All changes are saved in one call, after activity and flag are set.
                KrokSfery.Zrob("zapis kartoteki kontrahenta", () => kartoteka.Zapisz());

                return bylaAktywna;
            }
            catch (Exception ex) when (BledySfery.ZeSfery(ex))
            {
                if (SferaDostep.Zajety(ex))
                {
                    throw new KartotekaZajetaException(khId, ex.Message);
                }

                // The label "Kartoteka kontrahenta" and khId become the start of the translated
                // message.
                throw BledySfery.Opakuj(ex, "Kartoteka kontrahenta", khId, linia: linia);
            }
            finally
            {
                SferaDostep.Zwolnij(kartoteka);
            }
        }, ct);
    }

    /// <summary>
    /// <inheritdoc cref="IKontrahenciSfera.OpisKartotekiAsync"/>
    /// </summary>
    public Task<string> OpisKartotekiAsync(ISferaSession sesja, int khId, CancellationToken ct)
    {
        var aplikacja = SferaDostep.Aplikacja(sesja);

        return sesja.NaWatkuStaAsync(() =>
        {
            Kontrahent? kartoteka = null;

            try
            {
                // No KrokSfery wrapping and no catch here, so load or read failures reach the
                // caller untranslated.
                kartoteka = (Kontrahent)aplikacja.Kontrahenci.Wczytaj(khId);

                if (kartoteka is null)
                {
                    // A record Sfera does not return is described by its bare id.
                    return khId.ToString(CultureInfo.InvariantCulture);
                }

                // A null symbol or name leaves only spaces, which Trim removes; for example symbol
                // "K1" with no name gives "K1".
                var symbol = Convert.ToString(kartoteka.Symbol, CultureInfo.CurrentCulture);
                var nazwa = Convert.ToString(kartoteka.Nazwa, CultureInfo.CurrentCulture);
                return $"{symbol} {nazwa}".Trim();
            }
            finally
            {
                SferaDostep.Zwolnij(kartoteka);
            }
        }, ct);
    }
}
