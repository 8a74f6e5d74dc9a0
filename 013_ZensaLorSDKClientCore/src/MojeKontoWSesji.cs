using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core
{
    /// <summary>Pomost sesji/klienta dla zmiany hasła — zmiana hasła kasuje wszystkie sesje konta, w tym bieżącą, więc odpowiedź serwera przejmuje sesja i urządzenie samo pozostaje zalogowane.</summary>
    public static class MojeKontoWSesji
    {
        /// <summary>Zmienia hasło tokenem bieżącej sesji; po sukcesie, jeśli sesja udostępnia przejęcie par tokenów, zapisuje nową parę serwera.</summary>
        public static async Task<WynikOperacjiKonta<WynikZmianyHasla>> ZmienHasloAsync(
            IMojeKontoApi api,
            ILicenseSession sesja,
            string obecneHaslo,
            string noweHaslo,
            CancellationToken anulowanie = default)
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            if (sesja == null)
            {
                throw new ArgumentNullException(nameof(sesja));
            }

            // A null token is sent as an empty string rather than stopping the call here.
            var token = await sesja.GetAccessTokenAsync(anulowanie).ConfigureAwait(false);
            var wynik = await api
                .ZmienHasloAsync(token ?? string.Empty, obecneHaslo, noweHaslo, anulowanie)
                .ConfigureAwait(false);
            // Tokens are adopted only when the call succeeded, the server returned a full pair,
            // and the session implements IPrzejecieTokenowSesji. Otherwise the result is returned
            // untouched.
            if (wynik.Udalo && wynik.Dane?.NoweTokeny is { } nowe && sesja is IPrzejecieTokenowSesji przejecie)
            {
                await przejecie
                    .PrzyjmijTokenyAsync(nowe.AccessToken, nowe.RefreshToken, nowe.AccessTokenExpiresAt, nowe.RefreshTokenExpiresAt, anulowanie)
                    .ConfigureAwait(false);
                // This is set only after PrzyjmijTokenyAsync completes. If that call throws, the
                // exception propagates and the flag stays unset.
                wynik.Dane.SesjaOdnowiona = true;
            }

            return wynik;
        }
    }
}
