using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZensaLor.SDK.Client.Core.Api
{
    /// <summary>
    /// Odczyt token&#243;w konta bez podpisu i bez wywołania serwera.
    /// </summary>
    public static class TokenKonta
    {
        /// <summary>
        /// Czy token dostępu należy do pracownika.
        /// </summary>
        /// <param name="tokenDostepu">Token dostępu JWT.</param>
        /// <returns>True, gdy claim <c>konto</c> to <c>"pracownik"</c>.</returns>
        public static bool JestKontemPracownika(string tokenDostepu)
        {
            // The signature is not checked, so the result reflects whatever the payload claims.
            if (string.IsNullOrWhiteSpace(tokenDostepu))
            {
                return false;
            }

            var czesci = tokenDostepu.Split('.');
            // Nagłówek i podpis nie niosą nic o typie konta, więc odczytujemy wyłącznie ładunek.
            if (czesci.Length < 2)
            {
                return false;
            }

            // A malformed payload gives false instead of throwing. Bad base64 raises
            // FormatException, bad or non-object JSON raises JsonException, and a non-scalar konto
            // value raises ArgumentException on the cast.
            try
            {
                // Base64url to base64, then padding to a multiple of four, e.g. length 22 gets
                // "==". A remainder of 1 cannot occur in valid base64.
                var ladunek = czesci[1].Replace('-', '+').Replace('_', '/');
                switch (ladunek.Length % 4)
                {
                    case 0:
                        break;
                    case 2:
                        ladunek += "==";
                        break;
                    case 3:
                        ladunek += "=";
                        break;
                    default:
                        return false;
                }

                // A payload of literal null leaves dane null, which gives false.
                var dane = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Convert.FromBase64String(ladunek)));
                // Patrzymy na wartość, nie na obecność klucza.
                return string.Equals((string)dane?["konto"], "pracownik", StringComparison.Ordinal);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (JsonException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
