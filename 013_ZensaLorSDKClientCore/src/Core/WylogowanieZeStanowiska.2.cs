/*
 * Runs logout as three steps in a fixed order: flush pending usage through rozliczenie, end the
 * account session through sesja, then clear the license cache through klient. Each step catches
 * its own failure, logs it and records a readable reservation string, so a failed step does not
 * stop the steps after it. Counters and flags gathered along the way become the WynikWylogowania
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Models;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>Zakończenie pracy na stanowisku: zaległe zużycie, sesja konta i licencja ze składu, w ustalonej kolejności.</summary>
    public static class WylogowanieZeStanowiska
    {
        /// <summary>Rozliczenie, wylogowanie z konta i zdjęcie licencji ze składu, po kolei, każde odporne na błąd pozostałych.</summary>
        /// <remarks>
        /// Co się nie udało, wraca listą zastrzeżeń, nie wyjątkiem; przerywa jedynie anulowanie.
        /// </remarks>
        public static async Task<WynikWylogowania> WykonajAsync(
            ILicenseSession sesja,
            ILicenseClient klient,
            IRozliczenieFunkcji rozliczenie,
            ILogger dziennik = null,
            CancellationToken anulowanie = default)
        {
            ILogger zapis = dziennik ?? NullLogger.Instance;
            List<string> zastrzezenia = new List<string>();
            // These stay 0 or false when a step is skipped or fails, so the result then reports
            // nothing sent, no token invalidated and no license removed.
            int wyslane = 0;
            int zostaly = 0;
            bool tokenUniewazniony = false;
            bool licencjaZdjeta = false;

            // A null rozliczenie is skipped without adding a reservation, unlike a null sesja or
            // klient below.
            if (rozliczenie != null)
            {
                try
                {
                    WynikRozliczeniaZaleglosci wynik = await rozliczenie
                        .RozliczZaleglosciSzczegolowoAsync(anulowanie).ConfigureAwait(false);
                    wyslane = wynik.Przyjete;
                    zostaly = wynik.Niewyslane;
                    // For example, Przyjete 7 and Niewyslane 3 yield wyslane 7, zostaly 3 and one
                    // reservation naming 3.
                    if (zostaly > 0)
                    {
                        zastrzezenia.Add("w buforze zostało " + zostaly
                            + " szt. zaległego zużycia - pójdą przy następnym zalogowaniu na tej licencji");
                    }
                }
                catch (OperationCanceledException)
                {
                    // This catch must come before the general one, because
                    // OperationCanceledException is an Exception; without it, cancellation would
                    // become a reservation and the later steps would still run.
                    throw;
                }
                catch (Exception ex)
                {
                    zapis.LogWarning(ex, "Nie udalo sie oproznic bufora przed wylogowaniem");
                    zastrzezenia.Add("nie udało się wysłać zaległego zużycia (" + ex.Message + ")");
                }
            }

            if (sesja == null)
            {
                zastrzezenia.Add("nie było czynnej sesji konta");
            }
            else
            {
                try
                {
                    tokenUniewazniony = await sesja.LogoutAsync(anulowanie).ConfigureAwait(false);
                    // A false result means the server did not invalidate the refresh token; this
                    // is reported, but the license step still runs.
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
                    zastrzezenia.Add("wylogowanie z konta nie powiodło się w całości (" + ex.Message + ")");
                }
            }

            if (klient == null)
            {
                zastrzezenia.Add("licencjonowanie jest wyłączone - nie było czego zdejmować");
            }
            else
            {
                try
                {
                    await klient.ClearCacheAsync(anulowanie).ConfigureAwait(false);
                    // Set only after ClearCacheAsync completes, so a throw leaves licencjaZdjeta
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
                    zastrzezenia.Add("nie udało się zdjąć licencji ze składu (" + ex.Message + ")");
                }
            }

            // The array is empty when every step succeeded and rozliczenie was either null or left
            // nothing unsent.
            return new WynikWylogowania(
                tokenUniewazniony,
                wyslane,
                zostaly,
                licencjaZdjeta,
                zastrzezenia.ToArray());
        }
    }
}
