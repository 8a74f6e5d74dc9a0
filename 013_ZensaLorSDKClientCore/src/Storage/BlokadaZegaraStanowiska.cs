using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using Microsoft.Extensions.Logging;

#nullable enable

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Logika blokady zegara w znaczniku pracy. Klasa statyczna, bez stanu.
    ///
    /// Znacznik trzyma opis blokady (<see cref="ZnacznikPracy.BlokadaOpis"/>); gdy go brak,
    /// pokazywane jest <see cref="ZdanieZapasowe"/>.
    ///
    /// Blokadę zdejmuje wyłącznie serwer licencji: po doręczeniu zaległych zgłoszeń klient pyta
    /// o stan blokady i dopiero wtedy kasuje ją w znaczniku.
    /// </summary>
    internal static class BlokadaZegaraStanowiska
    {
        internal const string ZdanieZapasowe =
            "Licencja na tym komputerze została zablokowana po wykryciu zmiany czasu systemowego. "
            + "Ustaw poprawną datę i godzinę, a potem skontaktuj się z nami - zdjęcie blokady "
            + "wymaga naszej decyzji: pomoc@licencje.example.";

        /// <summary>
        /// Whitespace-only descriptions also fall back to ZdanieZapasowe.
        /// </summary>
        internal static string Opis(ZnacznikPracy znacznik)
            => string.IsNullOrWhiteSpace(znacznik.BlokadaOpis) ? ZdanieZapasowe : znacznik.BlokadaOpis!;

        /// <summary>
        /// Czy na tym komputerze nadal obowiązuje blokada. Gdy zaległe zgłoszenia zostały doręczone,
        /// a serwer melduje zdjęcie blokady, pola blokady są kasowane w znaczniku i zwracane jest
        /// "nie obowiązuje". Zapytanie, które się nie powiedzie, zostawia blokadę.
        /// </summary>
        internal static async Task<bool> ObowiazujeAsync(
            IZnacznikiPracy znaczniki,
            ZnacznikPracy? znacznik,
            bool zaleglosciDoreczone,
            Func<string, CancellationToken, Task<StanBlokadyZegaraResult?>> zapytajSerwer,
            ILogger dziennik,
            CancellationToken anulowanie)
        {
            // A null marker means no lock.
            if (znacznik == null || !znacznik.Zablokowane)
            {
                return false;
            }
            // Any doubt keeps the lock: only a confirmed answer from the server leads to clearing
            // it.
            if (!await ZdjetaPoStroniePridefenAsync(znacznik, zaleglosciDoreczone, zapytajSerwer, dziennik, anulowanie)
                    .ConfigureAwait(false))
            {
                return true;
            }
            dziennik.LogWarning("Blokada zegara z {Od} zdjęta po stronie Pridefen", znacznik.BlokadaOd);
            // Failure to clear is logged inside and swallowed, so this still reports the lock as
            // lifted for this call even if the marker keeps it.
            await ZdejmijWZnacznikuAsync(znaczniki, dziennik, anulowanie).ConfigureAwait(false);
            return false;
        }

        internal static async Task<bool> ZdjetaPoStroniePridefenAsync(
            ZnacznikPracy znacznik,
            bool zaleglosciDoreczone,
            Func<string, CancellationToken, Task<StanBlokadyZegaraResult?>> zapytajSerwer,
            ILogger dziennik,
            CancellationToken anulowanie)
        {
            // The server is asked only after pending reports arrive, so it decides with the
            // clock-change report in hand.
            if (!zaleglosciDoreczone)
            {
                dziennik.LogWarning(
                    "Blokada z {Od} obowiazuje - zgloszenie nie doszlo jeszcze do serwera",
                    znacznik.BlokadaOd);
                return false;
            }
            if (string.IsNullOrWhiteSpace(znacznik.KluczLicencji))
            {
                dziennik.LogWarning("Blokada z {Od} obowiazuje - znacznik nie zna klucza licencji", znacznik.BlokadaOd);
                return false;
            }
            try
            {
                StanBlokadyZegaraResult? stan = await zapytajSerwer(znacznik.KluczLicencji, anulowanie).ConfigureAwait(false);
                // A null answer counts as still locked.
                return stan != null && !stan.Zablokowana;
            }
            catch (OperationCanceledException) when (anulowanie.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                dziennik.LogWarning(
                    "Nie udalo sie zapytac o stan blokady zegara: {Blad}. Blokada zostaje.",
                    ex.Message);
                return false;
            }
        }

        private static async Task ZdejmijWZnacznikuAsync(
            IZnacznikiPracy znaczniki,
            ILogger dziennik,
            CancellationToken anulowanie)
        {
            try
            {
                // Re-reads the marker instead of using the caller's copy, so fields changed
                // meanwhile are kept and an already-cleared lock is not written again.
                ZnacznikPracy? biezacy = await znaczniki.OdczytajAsync(anulowanie).ConfigureAwait(false);
                if (biezacy == null || !biezacy.Zablokowane)
                {
                    return;
                }
                // Copies every field except the lock ones, which are nulled, and stamps
                // zegarStanowiskaPrzyZapisie with the current UTC time.
                await znaczniki.ZapiszAsync(new ZnacznikPracy(
                    biezacy.Otwarte,
                    biezacy.OstatnieBicie,
                    biezacy.Zamkniete,
                    biezacy.ZapisanoNaSerwerze,
                    biezacy.IdKlienta,
                    biezacy.KluczLicencji,
                    biezacy.ZalegleZgloszenie,
                    blokadaOd: null,
                    blokadaOpis: null,
                    pokazanePowiadomienia: biezacy.PokazanePowiadomienia,
                    zegarStanowiskaPrzyZapisie: DateTime.UtcNow), anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (anulowanie.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                dziennik.LogWarning("Nie udalo sie zdjac blokady zegara w znaczniku: {Blad}", ex.Message);
            }
        }
    }
}
