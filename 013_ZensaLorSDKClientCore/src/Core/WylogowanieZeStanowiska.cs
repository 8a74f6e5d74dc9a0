/*
 * Logs a workstation out in three ordered steps and reports the outcome in a result instead of
 * throwing. Pending usage is flushed first, while the session is still active; then the session's
 * server-side logout runs; last, the cached license is cleared unless it carries a workstation
 * key. An ordinary failure in any step is logged and becomes a Polish note in the result, so later
 * steps still run; only OperationCanceledException escapes. A null session or client skips its
 * step with a note, while a null rozliczenie skips silently.
 */
using ZensaLor.SDK.Client.Core.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>
/// Wylogowanie ze stanowiska: najpierw zaległe zużycie wysłane z czynną jeszcze sesją,
/// potem unieważnienie tokenu na serwerze, a na końcu zdjęcie licencji ze składu, o ile
/// na tym komputerze nie ma klucza stanowiska.
/// </summary>
public static class WylogowanieZeStanowiska
{
    public static async Task<WynikWylogowania> WykonajAsync(
        ILicenseSession? sesja,
        ILicenseClient? klient,
        IRozliczenieFunkcji? rozliczenie,
        ILogger? dziennik = null,
        CancellationToken anulowanie = default)
    {
        // A null logger becomes a no-op logger so the catch blocks can log without checks.
        var zapis = dziennik ?? NullLogger.Instance;
        var zastrzezenia = new List<string>();

        int wyslane = 0;
        int zostaly = 0;
        var tokenUniewazniony = false;
        var licencjaZdjeta = false;
        var kluczStanowiskaZostal = false;

        // Najpierw zaległe zużycie, dokąd jeszcze jest sesja.
        if (rozliczenie != null)
        {
            try
            {
                var rozliczenieZaleglosci = await rozliczenie
                    .RozliczZaleglosciSzczegolowoAsync(anulowanie)
                    .ConfigureAwait(false);
                wyslane = rozliczenieZaleglosci.Przyjete;
                zostaly = rozliczenieZaleglosci.Niewyslane;
                // A partial flush is not an error. For example, Przyjete 7 and Niewyslane 2 give
                // wyslane 7 and zostaly 2, plus a note that the 2 go out at the next login.
                if (zostaly > 0)
                {
                    zastrzezenia.Add($"w buforze zostało {zostaly} szt. zaległego zużycia - pójdą przy następnym zalogowaniu na tej licencji");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown ahead of the general catch, so a cancelled logout stops
                // here instead of recording a note and going on to the next step.
                throw;
            }
            catch (Exception ex)
            {
                zapis.LogWarning(ex, "Nie udalo sie oproznic bufora przed wylogowaniem");
                zastrzezenia.Add($"nie udało się wysłać zaległego zużycia ({ex.Message})");
            }
        }

        // Potem wylogowanie z konta — token unieważniony na serwerze.
        if (sesja == null)
        {
            zastrzezenia.Add("nie było czynnej sesji konta");
        }
        else
        {
            try
            {
                tokenUniewazniony = await sesja.LogoutAsync(anulowanie).ConfigureAwait(false);
                // A false return without an exception means the refresh token stays valid on the
                // server. It is noted, but clearing still proceeds.
                if (!tokenUniewazniony)
                {
                    zastrzezenia.Add("token odświeżający nie został unieważniony na serwerze - zostaje ważny do swojego terminu");
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                zapis.LogWarning(ex, "Wylogowanie z konta nie powiodlo sie w calosci");
                zastrzezenia.Add($"wylogowanie z konta nie powiodło się w całości ({ex.Message})");
            }
        }

        // Wreszcie licencja ze składu. Gdy na komputerze jest klucz stanowiska, licencja zostaje.
        if (klient == null)
        {
            zastrzezenia.Add("licencjonowanie jest wyłączone - nie było czego zdejmować");
        }
        else if (await KluczStanowiskaAsync(klient, anulowanie).ConfigureAwait(false))
        {
            // The license stays in the store without a note; only this flag in the result reports
            // it.
            kluczStanowiskaZostal = true;
        }
        else
        {
            try
            {
                await klient.ClearCacheAsync(anulowanie).ConfigureAwait(false);
                // This is set only after ClearCacheAsync returns, so a failed clear leaves it
                // false.
                licencjaZdjeta = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                zapis.LogError(ex, "Nie udalo sie zdjac licencji ze stanowiska");
                zastrzezenia.Add($"nie udało się zdjąć licencji ze składu ({ex.Message})");
            }
        }

        return new WynikWylogowania(
            tokenUniewazniony, wyslane, zostaly, licencjaZdjeta, zastrzezenia.ToArray())
        {
            KluczStanowiskaZostal = kluczStanowiskaZostal
        };
    }

    /// <summary>
    /// Czy na tym komputerze został klucz stanowiska.
    /// </summary>
    private static async Task<bool> KluczStanowiskaAsync(ILicenseClient klient, CancellationToken anulowanie)
    {
        try
        {
            var licencja = await klient.GetCachedLicenseAsync(anulowanie).ConfigureAwait(false);
            return licencja?.KluczStanowiska ?? false;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // Any read failure counts as no key, so the caller goes on to clear the cache. A
            // missing cached license counts the same way.
            return false;
        }
    }
}
