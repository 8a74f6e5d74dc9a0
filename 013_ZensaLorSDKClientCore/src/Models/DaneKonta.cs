using System;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Dane konta klienta razem z listą pól, które wolno zmieniać.
/// </summary>
public sealed class DaneKonta
{
    /// <summary>
    /// Values of accountType. Only the employee value is treated specially; any other value counts
    /// as the main account.
    /// </summary>
    public const string KontoGlowne = "main";
    public const string KontoPracownika = "employee";

    [JsonProperty("email")]
    public string Email { get; set; } = string.Empty;

    /// <summary>Czy adres dostał potwierdzenie.</summary>
    [JsonProperty("emailVerified")]
    public bool EmailPotwierdzony { get; set; }

    [JsonProperty("firstName")]
    public string? Imie { get; set; }

    [JsonProperty("lastName")]
    public string? Nazwisko { get; set; }

    [JsonProperty("companyName")]
    public string? NazwaFirmy { get; set; }

    [JsonProperty("nip")]
    public string? Nip { get; set; }

    [JsonProperty("phone")]
    public string? Telefon { get; set; }

    [JsonProperty("addressLine1")]
    public string? Adres1 { get; set; }

    [JsonProperty("addressLine2")]
    public string? Adres2 { get; set; }

    [JsonProperty("city")]
    public string? Miasto { get; set; }

    [JsonProperty("postalCode")]
    public string? KodPocztowy { get; set; }

    /// <summary>
    /// Defaults to PL when the payload has no country field.
    /// </summary>
    [JsonProperty("country")]
    public string Kraj { get; set; } = "PL";

    /// <summary>
    /// Lista pól, które wolno zmienić. Sprawdzaj przez <see cref="Edytowalne"/>,
    /// nie przez równość z konkretnymi kluczami.
    /// </summary>
    [JsonProperty("editableFields")]
    public string[] PolaEdytowalne { get; set; } = Array.Empty<string>();

    [JsonProperty("isAccountingOffice")]
    public bool BiuroRachunkowe { get; set; }

    /// <summary>Rodzaj konta logowania.</summary>
    [JsonProperty("accountType")]
    public string RodzajKonta { get; set; } = KontoGlowne;

    /// <summary><see langword="true"/> wyłącznie dla konta pracownika; wszystkie pozostałe wartości liczą się jako konto nadrzędne.</summary>
    [JsonIgnore]
    public bool JestKontemPracownika =>
        string.Equals(RodzajKonta, KontoPracownika, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Czy wolno zmienić dane firmy: nie na koncie pracownika i tylko wtedy, gdy
    /// <c>companyName</c> jest wśród pól edytowalnych.
    /// </summary>
    [JsonIgnore]
    public bool DaneFirmyEdytowalne => !JestKontemPracownika && Edytowalne("companyName");

    /// <summary>
    /// Case-insensitive exact match against the list. An empty list makes every field read-only.
    /// </summary>
    public bool Edytowalne(string pole) =>
        Array.Exists(PolaEdytowalne, p => string.Equals(p, pole, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// Zmiana danych konta. Pola pozostawione jako <see langword="null"/> nie trafiają do ciała zapytania.
/// </summary>
public sealed class ZmianaDanychKonta
{
    /// <summary>
    /// Set a field to an empty string rather than null if it must be sent. Null leaves it out of
    /// the request.
    /// </summary>
    [JsonProperty("firstName", NullValueHandling = NullValueHandling.Ignore)]
    public string? Imie { get; set; }

    [JsonProperty("lastName", NullValueHandling = NullValueHandling.Ignore)]
    public string? Nazwisko { get; set; }

    [JsonProperty("companyName", NullValueHandling = NullValueHandling.Ignore)]
    public string? NazwaFirmy { get; set; }

    [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
    public string? Telefon { get; set; }

    [JsonProperty("addressLine1", NullValueHandling = NullValueHandling.Ignore)]
    public string? Adres1 { get; set; }

    [JsonProperty("addressLine2", NullValueHandling = NullValueHandling.Ignore)]
    public string? Adres2 { get; set; }

    [JsonProperty("city", NullValueHandling = NullValueHandling.Ignore)]
    public string? Miasto { get; set; }

    [JsonProperty("postalCode", NullValueHandling = NullValueHandling.Ignore)]
    public string? KodPocztowy { get; set; }

    [JsonProperty("country", NullValueHandling = NullValueHandling.Ignore)]
    public string? Kraj { get; set; }

    /// <summary>
    /// Kopia zawierająca tylko imię, nazwisko i telefon.
    /// </summary>
    public ZmianaDanychKonta BezDanychFirmy() =>
        new() { Imie = Imie, Nazwisko = Nazwisko, Telefon = Telefon };
}

/// <summary>
/// Result of a password change, with the count of sessions signed out.
/// </summary>
public sealed class WynikZmianyHasla
{
    public int WylogowaneSesje { get; set; }

    public bool SesjaOdnowiona { get; set; }

    /// <summary>
    /// Never serialized, so the new tokens exist only inside this process.
    /// </summary>
    [JsonIgnore]
    public Core.SessionTokens? NoweTokeny { get; set; }

    public override string ToString() => $"Hasło zmienione, wylogowane sesje: {WylogowaneSesje}";
}
