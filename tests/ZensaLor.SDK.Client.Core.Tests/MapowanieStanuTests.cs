/*
 * Checks how server error codes and licence status strings map to LicenseStatus values. It also
 * checks how a ValidationResult becomes the StanLicencji summary, and how expiry notices get their
 * kind, weight and cache key. Each test calls static mappers or factories directly, with no server
 * and no shared state.
 */
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using Xunit;

namespace ZensaLor.SDK.Client.Core.Tests;

public class MapowanieStanuTests
{
    /// <summary>
    /// Each code must map to its expected status, and that status must count as blocking. The
    /// padded lowercase past-due code shows that matching ignores case and surrounding spaces. An
    /// unknown code or null falls back to Invalid rather than letting the licence through.
    /// </summary>
    [Theory]
    [InlineData("PAYMENT_REQUIRED", LicenseStatus.Suspended)]
    [InlineData(" subscription_past_due ", LicenseStatus.Suspended)]
    [InlineData("LICENSE_EXPIRED", LicenseStatus.Expired)]
    [InlineData("DEVICE_LIMIT_EXCEEDED", LicenseStatus.Blocked)]
    [InlineData("TIME_MANIPULATION_DETECTED", LicenseStatus.Blocked)]
    [InlineData("LICENSE_NOT_FOUND", LicenseStatus.Invalid)]
    [InlineData("NOWY_KOD_SERWERA", LicenseStatus.Invalid)]
    [InlineData(null, LicenseStatus.Invalid)]
    public void KodSerwera_DajeStatusBlokujacy(string? kod, LicenseStatus oczekiwany)
    {
        Assert.Equal(oczekiwany, LicenseStatusMapper.FromErrorCode(kod));
        Assert.True(LicenseStatusMapper.IsBlocking(oczekiwany));
    }

    [Fact]
    public void PolaStatusuIKodyLicencyjne()
    {
        // An Active status string yields null, while revoked maps to Blocked. nip_mismatch counts
        // as a licence code but HTTP_500 does not, and Warning is not blocking.
        Assert.Null(LicenseStatusMapper.FromLicenseStatusField("Active"));
        Assert.Equal(LicenseStatus.Blocked, LicenseStatusMapper.FromLicenseStatusField("revoked"));
        Assert.True(LicenseStatusMapper.DotyczyLicencji("nip_mismatch"));
        Assert.False(LicenseStatusMapper.DotyczyLicencji("HTTP_500"));
        Assert.False(LicenseStatusMapper.IsBlocking(LicenseStatus.Warning));
    }

    [Fact]
    public void StanLicencji_ZWyniku_OdmowaZKodem_ZegarIWaznaZPamieci()
    {
        // A refusal keeps the server code both as KodPowodu and inside the readable Powod text,
        // and it blocks saving.
        var odmowa = StanLicencji.ZWyniku(new ValidationResult { IsValid = false, Status = LicenseStatus.Invalid, ErrorCode = "LICENSE_NOT_FOUND" });
        Assert.False(odmowa.Wazna);
        Assert.True(odmowa.BlokujeZapis);
        Assert.Equal("LICENSE_NOT_FOUND", odmowa.KodPowodu);
        Assert.Contains("LICENSE_NOT_FOUND", odmowa.Powod);

        // The clock-tamper code exported by LicenseClient is what sets ZablokowanaPoZmianieCzasu.
        var zegar = StanLicencji.ZWyniku(new ValidationResult { IsValid = false, Status = LicenseStatus.Blocked, ErrorCode = LicenseClient.KodBlokadyZegara });
        Assert.True(zegar.ZablokowanaPoZmianieCzasu);

        // A valid offline result with a demo licence is reported as valid, demo and read from the
        // local cache. A null result is treated as not valid.
        var offline = StanLicencji.ZWyniku(new ValidationResult
        {
            IsValid = true,
            IsOffline = true,
            License = new LicenseInfo { LicenseType = "demo", ExpirationDate = DateTime.UtcNow.AddDays(5) },
        });
        Assert.True(offline.Wazna);
        Assert.True(offline.Demo);
        Assert.True(offline.ZPamieciPodrecznej);

        Assert.False(StanLicencji.ZWyniku(null).Wazna);
    }

    [Fact]
    public void Powiadomienia_KluczPamieciIWagaPoNazwachRodzaju()
    {
        var teraz = DateTime.UtcNow;
        // Five days left with 7 as the second number gives an Informacja notice keyed by kind and
        // that number, Wygasa:7. One day left on a demo switches the kind to Demo and raises the
        // weight to Pilne.
        var wygasa = PowiadomienieLicencji.Wygasa(5, 7, teraz.AddDays(5), demo: false);
        Assert.Equal(RodzajPowiadomienia.Wygasa, wygasa.Rodzaj);
        Assert.Equal(WagaPowiadomienia.Informacja, wygasa.Waga);
        Assert.Equal("Wygasa:7", wygasa.KluczPamieci);

        var demo = PowiadomienieLicencji.Wygasa(1, 1, teraz.AddDays(1), demo: true);
        Assert.Equal(RodzajPowiadomienia.Demo, demo.Rodzaj);
        Assert.Equal(WagaPowiadomienia.Pilne, demo.Waga);

        // PodstawaWygasa keys also carry the end date as yyyyMMdd, so 2 Jan 2030 with 3 gives
        // PodstawaWygasa:3@20300102.
        var podstawa = PowiadomienieLicencji.PodstawaWygasa(3, 3, new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc));
        Assert.Equal("PodstawaWygasa:3@20300102", podstawa.KluczPamieci);
    }
}
