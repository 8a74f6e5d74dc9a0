/*
 * Exercises LicensePolicy, the rules that turn a cached LicenseInfo and the current time into a
 * ValidationResult online or offline. The same rules choose the offline day limit and judge
 * whether the system clock was moved. The Licencja helper sets the licence's own OfflineMaxDays to
 * 0, so the limit passed to each call (14) or a server-supplied value decides. The options checks
 * at the end tie the client-side fallback and the transport to the same limits.
 */
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using Xunit;

namespace ZensaLor.SDK.Client.Core.Tests;

public class PolitykaLicencjiTests
{
    /// <summary>
    /// Defaults are an active, perpetual licence with no expiry date. LastSyncAt must always be
    /// given because the offline rules count days from it.
    /// </summary>
    private static LicenseInfo Licencja(DateTime ostatniaSynchronizacja, DateTime? wygasa = null, string status = "active", string typ = "perpetual") => new()
    {
        LicenseKey = "KLUCZ",
        Status = status,
        LicenseType = typ,
        LastSyncAt = ostatniaSynchronizacja,
        ExpirationDate = wygasa,
        OfflineMaxDays = 0,
    };

    [Fact]
    public void WynikOnline_WaznaLicencjaPracuje_AStatusSerweraBlokuje()
    {
        var teraz = DateTime.UtcNow;
        // Expiring in 200 days is Valid and reports all 14 offline days. Expiring in 3 days stays
        // valid but drops to Warning.
        var wazna = LicensePolicy.BuildOnlineResult(Licencja(teraz, teraz.AddDays(200)), 14);
        Assert.True(wazna.IsValid);
        Assert.Equal(LicenseStatus.Valid, wazna.Status);
        Assert.Equal(14, wazna.OfflineDaysRemaining);

        var wygasa = LicensePolicy.BuildOnlineResult(Licencja(teraz, teraz.AddDays(3)), 14);
        Assert.Equal(LicenseStatus.Warning, wygasa.Status);
        Assert.True(wygasa.IsValid);

        // A subscription renews itself, so it never warns about expiry.
        Assert.Equal(LicenseStatus.Valid, LicensePolicy.BuildOnlineResult(Licencja(teraz, teraz.AddDays(3), typ: "subscription"), 14).Status);

        // A suspended status overrides a far expiry date: the result is invalid, carries
        // LICENSE_SUSPENDED and is blocked.
        var zawieszona = LicensePolicy.BuildOnlineResult(Licencja(teraz, teraz.AddDays(200), "suspended"), 14);
        Assert.False(zawieszona.IsValid);
        Assert.Equal(LicenseStatus.Suspended, zawieszona.Status);
        Assert.Equal("LICENSE_SUSPENDED", zawieszona.ErrorCode);
        Assert.True(zawieszona.IsBlocked);
    }

    [Fact]
    public void WynikOffline_PracujeWGranicachDni_APotemWymagaSynchronizacji()
    {
        var teraz = DateTime.UtcNow;

        // Offline days are counted from LastSyncAt, so a sync 5 days ago with a limit of 14 leaves
        // 9. At 12 days back only 2 remain, which with the last argument 3 yields Warning and a
        // grace period. At 15 days the limit is passed and the licence blocks with SYNC_REQUIRED.
        var wGranicach = LicensePolicy.BuildOfflineResult(Licencja(teraz.AddDays(-5)), teraz, 14, 3);
        Assert.True(wGranicach.IsValid);
        Assert.True(wGranicach.IsOffline);
        Assert.Equal(9, wGranicach.OfflineDaysRemaining);

        var ostrzezenie = LicensePolicy.BuildOfflineResult(Licencja(teraz.AddDays(-12)), teraz, 14, 3);
        Assert.Equal(LicenseStatus.Warning, ostrzezenie.Status);
        Assert.NotNull(ostrzezenie.GracePeriod);

        var poTerminie = LicensePolicy.BuildOfflineResult(Licencja(teraz.AddDays(-15)), teraz, 14, 3);
        Assert.False(poTerminie.IsValid);
        Assert.Equal("SYNC_REQUIRED", poTerminie.ErrorCode);
        Assert.Equal(LicenseStatus.Blocked, poTerminie.Status);

        // DateTime.MinValue as the last sync means the licence was never checked online, and it is
        // reported with its own code.
        var nigdy = LicensePolicy.BuildOfflineResult(Licencja(DateTime.MinValue), teraz, 14, 3);
        Assert.Equal("NEVER_VERIFIED", nigdy.ErrorCode);

        // The expiry 23 hours ago wins even though the last sync is within the offline limit.
        var wygasla = LicensePolicy.BuildOfflineResult(Licencja(teraz.AddDays(-1), teraz.AddDays(-1).AddHours(1)), teraz, 14, 3);
        Assert.Equal(LicenseStatus.Expired, wygasla.Status);
    }

    [Fact]
    public void DniOffline_WartoscSerweraWygrywa_ZeroZmuszaDoPolaczenia()
    {
        // With no server value the passed 14 is used. Once the server value is 0, even a sync an
        // hour old requires going online, and the result reports a limit of 0.
        var licencja = Licencja(DateTime.UtcNow.AddHours(-1));
        Assert.Equal(14, LicensePolicy.ResolveOfflineMaxDays(licencja, 14));

        licencja.OfflineMaxDaysZSerwera = 0;
        var wynik = LicensePolicy.BuildOfflineResult(licencja, DateTime.UtcNow, 14, 3);
        Assert.False(wynik.IsValid);
        Assert.Equal("SYNC_REQUIRED", wynik.ErrorCode);
        Assert.Equal(0, wynik.OfflineMaxDays);

        // The client-side fallback may not go above what the server enforces.
        var opcje = new LicenseClientOptions { ApiUrl = "https://x", ProgramName = "P", ProgramSecret = "S", FallbackOfflineMaxDays = 31 };
        Assert.Throws<ArgumentException>(() => opcje.Validate());
        // With default options a plain http address is refused outright with a SecurityException.
        var http = new LicenseClientOptions { ApiUrl = "http://x", ProgramName = "P", ProgramSecret = "S" };
        Assert.Throws<System.Security.SecurityException>(() => http.Validate());
    }

    [Fact]
    public void KontrolaZegara_CofniecieBlokuje_ZapasIDoPrzoduNie()
    {
        // The first argument is a previously recorded time. A record 30 minutes either side of now
        // stays within the one-hour margin, but a record 3 hours ahead of now means the clock went
        // back.
        var teraz = DateTime.UtcNow;
        var margines = TimeSpan.FromHours(1);

        Assert.Equal(WerdyktZegara.WPorzadku, LicensePolicy.SprawdzZegar(teraz.AddMinutes(-30), null, teraz, margines).Werdykt);
        Assert.Equal(WerdyktZegara.WPorzadku, LicensePolicy.SprawdzZegar(teraz.AddMinutes(30), null, teraz, margines).Werdykt);

        var cofniety = LicensePolicy.SprawdzZegar(teraz.AddHours(3), null, teraz, margines);
        Assert.True(cofniety.Cofnieto);

        // A server reference 2 hours ahead of local time also counts as a rollback. One 2 hours
        // behind is reported as moved forward and not as a rollback.
        var wobecSerwera = new ZegarOdniesienia(ZrodloCzasuOdniesienia.SerwerLicencji, teraz.AddHours(2), teraz, TimeSpan.FromMinutes(30));
        Assert.True(LicensePolicy.SprawdzZegar(null, null, teraz, margines, wobecSerwera).Cofnieto);

        var doPrzodu = new ZegarOdniesienia(ZrodloCzasuOdniesienia.SerwerLicencji, teraz.AddHours(-2), teraz, TimeSpan.FromMinutes(30));
        var werdykt = LicensePolicy.SprawdzZegar(null, null, teraz, margines, doPrzodu);
        Assert.False(werdykt.Cofnieto);
        Assert.True(werdykt.PrzestawionyDoPrzodu);
    }
}
