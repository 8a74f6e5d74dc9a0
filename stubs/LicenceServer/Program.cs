// Stand-in for the Pridefen licence and account server that ZensaLor.SDK.Client.Core calls.
// Loopback HTTP only (127.0.0.1, port from the first argument). As a licence server it always
// refuses: validation, activation and feature consumption answer with the SDK's own refusal
// codes, and no licence is ever issued. Accounts live in memory: register, verify (8-digit code readable
// through the test-only /_stub/verification-code path), log in, refresh, log out, reset the password
// (8-digit code readable through /_stub/reset-code; a reset ends the account's sessions); unknown or
// unverified accounts are refused.
// Employee accounts: none exist, so every id is not found and invitations hit the limit.
// The product catalogue (products, tiers, features, versions) is read from a JSON data file, the second
// argument (default: katalog.json beside the program). Payments: checkout sessions are created but
// stay unpaid; only a test's own call to POST /_stub/checkout/{id}/paid marks one paid, and even
// then no licence changes.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5087;
var serwer = new SerwerLicencji(port, args.Length > 1 ? args[1] : null);
serwer.Start();
Console.WriteLine("LicenceServer stand-in listening on http://127.0.0.1:" + port + "/");
var koniec = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; koniec.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => koniec.Set();
koniec.Wait();
serwer.Stop();

public sealed class SerwerLicencji
{
    private sealed class Konto
    {
        public int Id;
        public string Email = "";
        public string Haslo = "";
        public bool Zweryfikowane;
        public string KodWeryfikacji = "";
        public string? TokenResetu;
        public string Imie = "";
        public string Nazwisko = "";
    }

    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, Konto> _konta = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, Konto> _tokenyDostepu = new();
    private readonly ConcurrentDictionary<string, Konto> _tokenyOdswiezania = new();
    private readonly ConcurrentDictionary<string, bool> _sesjePlatnosci = new();
    private readonly ConcurrentDictionary<string, (int Ile, DateTime Kiedy)> _blokadyZegara = new();
    private readonly JsonArray _katalog;
    private int _ostatnieId;

    public SerwerLicencji(int port, string? plikKatalogu = null)
    {
        Port = port;
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        // The catalogue is read once, here. Later edits to the data file are not seen until a
        // restart.
        _katalog = JsonNode.Parse(File.ReadAllText(plikKatalogu ?? Path.Combine(AppContext.BaseDirectory, "katalog.json")))!.AsArray();
    }

    public int Port { get; }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(PetlaAsync);
    }

    public void Stop()
    {
        try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
    }

    private async Task PetlaAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext kontekst;
            try { kontekst = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Obsluz(kontekst));
        }
    }

    private void Obsluz(HttpListenerContext k)
    {
        int status;
        object? odpowiedz;
        try
        {
            string cialo;
            using (var czytnik = new StreamReader(k.Request.InputStream, Encoding.UTF8))
            {
                cialo = czytnik.ReadToEnd();
            }

            JsonObject dane = string.IsNullOrWhiteSpace(cialo) ? new JsonObject() : JsonNode.Parse(cialo) as JsonObject ?? new JsonObject();
            string sciezka = k.Request.Url!.AbsolutePath.TrimEnd('/');
            (status, odpowiedz) = Odpowiedz(k.Request.HttpMethod, sciezka, dane, k.Request);
        }
        catch (Exception ex)
        {
            (status, odpowiedz) = (400, Blad("BAD_REQUEST", ex.Message));
        }

        byte[] bajty = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(odpowiedz));
        k.Response.StatusCode = status;
        k.Response.ContentType = "application/json";
        k.Response.Headers["Date"] = DateTime.UtcNow.ToString("R");
        k.Response.ContentLength64 = bajty.Length;
        k.Response.OutputStream.Write(bajty, 0, bajty.Length);
        k.Response.Close();
    }

    private static object Blad(string kod, string opis, object? dodatki = null)
        => new Dictionary<string, object?> { ["errorCode"] = kod, ["message"] = opis, ["details"] = dodatki };

    private static string Tekst(JsonObject o, string nazwa) => o[nazwa]?.GetValue<string>() ?? "";

    private Konto? Zalogowany(HttpListenerRequest r)
    {
        string? naglowek = r.Headers["Authorization"];
        if (naglowek == null || !naglowek.StartsWith("Bearer ", StringComparison.Ordinal)) return null;
        return _tokenyDostepu.TryGetValue(naglowek.Substring(7).Trim(), out var konto) ? konto : null;
    }

    private static readonly (int, object) BrakLogowania = (401, Blad("LOGIN_REQUIRED", "Zaloguj się na konto Pridefen."));
    private static readonly (int, object) NieznanaLicencja = (403, Blad("LICENSE_NOT_FOUND", "Serwer licencji nie zna tej licencji."));

    private (int, object?) Odpowiedz(string metoda, string sciezka, JsonObject d, HttpListenerRequest r)
    {
        string[] cz = sciezka.Trim('/').Split('/');

        // Test-only control paths.
        if (sciezka == "/_stub/verification-code")
            return _konta.TryGetValue(r.QueryString["email"] ?? "", out var kv) ? (200, new { code = kv.KodWeryfikacji }) : (404, Blad("ACCOUNT_NOT_FOUND", "Brak konta."));
        if (sciezka == "/_stub/reset-code")
            return _konta.TryGetValue(r.QueryString["email"] ?? "", out var kr) ? (200, new { code = kr.TokenResetu }) : (404, Blad("ACCOUNT_NOT_FOUND", "Brak konta."));
        if (metoda == "POST" && cz.Length == 4 && cz[0] == "_stub" && cz[1] == "checkout" && cz[3] == "paid")
        {
            if (!_sesjePlatnosci.ContainsKey(cz[2])) return (404, Blad("SESSION_NOT_FOUND", "Brak sesji."));
            _sesjePlatnosci[cz[2]] = true;
            return (200, new { paid = true });
        }

        // Licence path: always refuses.
        // A reported clock change locks the key; nothing here lifts a lock.
        if (sciezka == "/api/v1/licenses/clock-lock/status")
        {
            bool jest = _blokadyZegara.TryGetValue(Tekst(d, "licenseKey"), out var blokada);
            return (200, new { zablokowana = jest, ktoryRaz = jest ? blokada.Ile : 0, ostatnieZgloszenie = jest ? blokada.Kiedy : (DateTime?)null });
        }
        if (sciezka == "/api/v1/licenses/clock-lock/report")
        {
            var wpis = _blokadyZegara.AddOrUpdate(Tekst(d, "licenseKey"), _ => (1, DateTime.UtcNow), (_, b) => (b.Ile + 1, DateTime.UtcNow));
            return (200, new { przyjete = true, licencjaZablokowana = true, ktoryRaz = wpis.Ile, message = "Zgłoszenie przyjęte - licencja na tym stanowisku zablokowana." });
        }
        if (sciezka is "/api/v1/licenses/features/consume" or "/api/v1/licenses/features/consume-tokens")
            return (403, Blad("LICENSE_NOT_FOUND", "Serwer licencji nie zna tej licencji - zużycie odrzucone."));
        if (sciezka == "/api/v1/licenses/activate-from-account")
            return Zalogowany(r) == null ? BrakLogowania : NieznanaLicencja;
        if (sciezka.StartsWith("/api/v1/licenses/", StringComparison.Ordinal) || sciezka == "/api/v1/bedrock/heartbeat")
            return NieznanaLicencja;

        // Accounts.
        if (metoda == "POST" && sciezka == "/api/v1/auth/register")
        {
            string email = Tekst(d, "email").Trim();
            if (email.Length == 0 || !email.Contains('@')) return (400, Blad("INVALID_EMAIL", "Podaj poprawny adres e-mail."));
            if (Tekst(d, "password").Length < 8) return (400, Blad("WEAK_PASSWORD", "Hasło musi mieć co najmniej 8 znaków."));
            if (_konta.TryGetValue(email, out var jest))
                return (409, Blad(jest.Zweryfikowane ? "EMAIL_EXISTS" : "EMAIL_EXISTS_UNVERIFIED", "Konto z tym adresem już istnieje."));
            var konto = new Konto
            {
                Id = Interlocked.Increment(ref _ostatnieId),
                Email = email,
                Haslo = Tekst(d, "password"),
                KodWeryfikacji = Random.Shared.Next(10000000, 100000000).ToString(),
                Imie = Tekst(d, "firstName"),
                Nazwisko = Tekst(d, "lastName"),
            };
            _konta[email] = konto;
            return (201, new { customerId = konto.Id, email, requiresVerification = true, message = "Wysłaliśmy kod weryfikacyjny." });
        }
        if (metoda == "POST" && sciezka == "/api/v1/auth/verify-email")
        {
            if (!_konta.TryGetValue(Tekst(d, "email"), out var konto)) return (404, Blad("ACCOUNT_NOT_FOUND", "Nie ma konta z tym adresem."));
            if (konto.KodWeryfikacji != Tekst(d, "code")) return (400, Blad("INVALID_CODE", "Kod weryfikacyjny jest niepoprawny."));
            konto.Zweryfikowane = true;
            return (200, new { verified = true });
        }
        if (metoda == "POST" && sciezka == "/api/v1/auth/resend-verification")
        {
            if (!_konta.TryGetValue(Tekst(d, "email"), out var konto)) return (404, Blad("ACCOUNT_NOT_FOUND", "Nie ma konta z tym adresem."));
            if (konto.Zweryfikowane) return (409, Blad("ALREADY_VERIFIED", "Adres jest już potwierdzony."));
            konto.KodWeryfikacji = Random.Shared.Next(10000000, 100000000).ToString();
            return (200, new { sent = true });
        }
        if (metoda == "POST" && sciezka == "/api/v1/auth/forgot-password")
        {
            if (_konta.TryGetValue(Tekst(d, "email"), out var konto)) konto.TokenResetu = Random.Shared.Next(10000000, 100000000).ToString();
            return (200, new { sent = true });
        }
        if (metoda == "POST" && sciezka == "/api/v1/auth/reset-password")
        {
            if (!_konta.TryGetValue(Tekst(d, "email"), out var konto) || konto.TokenResetu == null || konto.TokenResetu != Tekst(d, "token"))
                return (400, Blad("INVALID_RESET_TOKEN", "Link do zmiany hasła jest nieważny."));
            konto.Haslo = Tekst(d, "newPassword");
            konto.TokenResetu = null;
            foreach (var t in _tokenyDostepu.Where(t => t.Value == konto)) _tokenyDostepu.TryRemove(t);
            foreach (var t in _tokenyOdswiezania.Where(t => t.Value == konto)) _tokenyOdswiezania.TryRemove(t);
            return (200, new { reset = true });
        }
        if (metoda == "POST" && sciezka == "/api/v1/auth/login")
        {
            if (!_konta.TryGetValue(Tekst(d, "email"), out var konto) || konto.Haslo != Tekst(d, "password"))
                return (401, Blad("INVALID_CREDENTIALS", "Nieprawidłowy adres e-mail lub hasło."));
            if (!konto.Zweryfikowane) return (403, Blad("EMAIL_NOT_VERIFIED", "Potwierdź adres e-mail kodem z wiadomości."));
            return (200, WydajTokeny(konto));
        }
        if (metoda == "POST" && sciezka == "/api/v1/auth/refresh")
        {
            if (!_tokenyOdswiezania.TryRemove(Tekst(d, "refreshToken"), out var konto))
                return (401, Blad("INVALID_REFRESH_TOKEN", "Sesja wygasła - zaloguj się ponownie."));
            return (200, WydajTokeny(konto));
        }
        if (metoda == "POST" && sciezka == "/api/v1/auth/logout")
        {
            _tokenyOdswiezania.TryRemove(Tekst(d, "refreshToken"), out _);
            return (200, new { loggedOut = true });
        }

        // Catalogue from the data file; demo tiers only when asked for.
        if (sciezka == "/api/v1/products") return (200, _katalog);
        if (cz.Length == 5 && cz[2] == "products" && cz[4] == "tiers" && Produkt(cz[3]) is JsonNode zPoziomami)
            return (200, (zPoziomami["tiers"] as JsonArray ?? new JsonArray()).Where(t => r.QueryString["includeDemo"] == "true" || t?["isDemoTier"]?.GetValue<bool>() != true));
        if (cz.Length == 5 && cz[2] == "features" && cz[3] == "product" && Produkt(cz[4]) is JsonNode zFunkcjami)
            return (200, zFunkcjami["features"] ?? new JsonArray());
        if (cz.Length == 4 && cz[2] == "products" && Produkt(cz[3]) is JsonNode produkt)
            return (200, new { id = produkt["productId"], internalName = produkt["symbol"], displayName = produkt["name"], description = produkt["description"], isActive = true, tiers = produkt["tiers"] ?? new JsonArray(), versions = produkt["versions"] ?? new JsonArray() });
        if (cz.Length == 5 && cz[2] == "products" && cz[4] == "versions" && Produkt(cz[3]) is JsonNode zWersjami)
            return (200, zWersjami["versions"] ?? new JsonArray());
        if (cz.Length == 5 && cz[3] == "by-symbol" && _katalog.FirstOrDefault(p => p?["symbol"]?.ToString() == cz[4]) is JsonNode zSymbolem)
            return (200, new { productId = zSymbolem["productId"], symbol = zSymbolem["symbol"], name = zSymbolem["name"] });
        if (sciezka.StartsWith("/api/v1/products/", StringComparison.Ordinal) || sciezka.StartsWith("/api/v1/features/product/", StringComparison.Ordinal))
            return (404, Blad("PRODUCT_NOT_FOUND", "Nie ma takiego produktu."));

        // Everything below needs a signed-in account.
        Konto? ja = Zalogowany(r);
        if (ja == null) return BrakLogowania;

        if (sciezka == "/api/v1/customer/licenses" && metoda == "GET") return (200, Array.Empty<object>());
        if (sciezka is "/api/v1/customer/devices/release" or "/api/v1/customer/devices/deactivate") return NieznanaLicencja;
        if (sciezka == "/api/v1/customer/demo") return (403, Blad("DEMO_NOT_AVAILABLE", "Wersja demo nie jest dostępna dla tego programu."));
        if (sciezka == "/api/v1/customer/me" && metoda == "GET")
            return (200, new { id = ja.Id, email = ja.Email, firstName = ja.Imie, lastName = ja.Nazwisko });
        if (sciezka == "/api/v1/customer/me")
        {
            // Fields left out of the request keep their stored values.
            if (d["firstName"] != null) ja.Imie = Tekst(d, "firstName");
            if (d["lastName"] != null) ja.Nazwisko = Tekst(d, "lastName");
            return (200, new { id = ja.Id, email = ja.Email, firstName = ja.Imie, lastName = ja.Nazwisko });
        }
        if (sciezka == "/api/v1/customer/me/password")
        {
            if (ja.Haslo != Tekst(d, "currentPassword")) return (400, Blad("INVALID_PASSWORD", "Obecne hasło jest nieprawidłowe."));
            ja.Haslo = Tekst(d, "newPassword");
            // Unlike a reset, a password change leaves every earlier access and refresh token
            // working alongside the new pair.
            return (200, WydajTokeny(ja));
        }
        if (sciezka == "/api/v1/customer/subaccounts" && metoda == "GET") return (200, new { subaccounts = Array.Empty<object>(), limit = 0, used = 0 });
        if (sciezka == "/api/v1/customer/subaccounts")
            return (403, Blad("SUBACCOUNT_LIMIT_REACHED", "Licencja nie obejmuje kont pracowniczych.", null));
        if (sciezka.StartsWith("/api/v1/customer/subaccounts/", StringComparison.Ordinal))
            return (404, Blad("SUBACCOUNT_NOT_FOUND", "Nie ma takiego konta pracownika."));
        if (sciezka.StartsWith("/api/v1/customer/licenses/", StringComparison.Ordinal)) return NieznanaLicencja;

        // Payments: offers empty, sessions created unpaid.
        if (cz.Length == 5 && cz[0] == "api" && cz[2] == "stripe" && cz[4] == "offer")
            return (200, new { licenseKey = Tekst(d, "licenseKey"), offers = Array.Empty<object>(), features = Array.Empty<object>(), availablePeriods = Array.Empty<object>() });
        if (cz.Length == 5 && cz[0] == "api" && cz[2] == "stripe" && cz[4] == "create-session")
        {
            string id = "cs_stub_" + Guid.NewGuid().ToString("N");
            _sesjePlatnosci[id] = false;
            string tryb = Tekst(d, "mode").Length > 0 ? Tekst(d, "mode") : Tekst(d, "tryb");
            // The amount is always 0 and the currency always PLN, whatever product, tier or period
            // the request names.
            return (200, new
            {
                sessionId = id,
                checkoutUrl = "http://127.0.0.1:" + Port + "/checkout/" + id,
                clientSecret = string.Equals(tryb, "embedded", StringComparison.OrdinalIgnoreCase) ? id + "_secret" : null,
                currency = "PLN",
                amount = 0m,
                priceType = Tekst(d, "priceType"),
                featureCode = Tekst(d, "featureCode"),
            });
        }
        if (cz.Length == 7 && cz[0] == "api" && cz[2] == "stripe" && cz[4] == "session" && cz[6] == "status")
        {
            if (!_sesjePlatnosci.TryGetValue(cz[5], out bool oplacona)) return (404, Blad("SESSION_NOT_FOUND", "Nie ma takiej sesji płatności."));
            return (200, new
            {
                sessionId = cz[5],
                status = oplacona ? "complete" : "open",
                paymentStatus = oplacona ? "paid" : "unpaid",
                licenseUpdated = false,
                packageGranted = false,
                featureGranted = false,
            });
        }

        return (404, Blad("NOT_FOUND", "Nieznana ścieżka " + sciezka));
    }

    private JsonNode? Produkt(string id) => _katalog.FirstOrDefault(p => p?["productId"]?.ToString() == id);

    private object WydajTokeny(Konto konto)
    {
        string dostep = Jwt(konto, 900);
        string odswiezanie = Guid.NewGuid().ToString("N");
        // Access tokens are never expired here, despite the 900-second expiresIn and exp claim.
        // Logout also leaves them working; only a password reset or a restart ends them.
        _tokenyDostepu[dostep] = konto;
        // Refresh tokens never expire either, whatever refreshExpiresIn says. Each works once,
        // because refresh removes it before issuing a new pair.
        _tokenyOdswiezania[odswiezanie] = konto;
        return new { customerId = konto.Id, email = konto.Email, accessToken = dostep, refreshToken = odswiezanie, expiresIn = 900, refreshExpiresIn = 86400 };
    }

    /// <summary>Unsigned JWT-shaped token so the SDK's payload reader has something to read.</summary>
    private static string Jwt(Konto konto, int sekundy)
    {
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        long exp = DateTimeOffset.UtcNow.AddSeconds(sekundy).ToUnixTimeSeconds();
        string ladunek = JsonSerializer.Serialize(new { sub = konto.Id.ToString(), email = konto.Email, konto = "wlasciciel", exp, jti = Guid.NewGuid().ToString("N") });
        return B64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + B64(ladunek) + ".stub";
    }
}
