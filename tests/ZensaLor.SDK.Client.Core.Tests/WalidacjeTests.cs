/*
 * Covers three standalone helpers: module period dates judged by calendar day, phone number
 * checks, and reading the account kind from an access token payload. Every input is a literal or
 * is built inside the test.
 */
using System.Text;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Walidacja;
using Xunit;

namespace ZensaLor.SDK.Client.Core.Tests;

public class WalidacjeTests
{
    [Fact]
    public void OkresModulu_KoniecOPolnocyToPoprzedniDzien_ZegarCofnietyNieWydluza()
    {
        // 2030-03-11 23:00 UTC is midnight 12 Mar in Warsaw (CET).
        var koniec = new DateTime(2030, 3, 11, 23, 0, 0, DateTimeKind.Utc);
        // An end at midnight belongs to the previous day, so the last day is 11 Mar, and the
        // module is valid up to but not including the end instant. From noon UTC on 10 Mar two
        // days remain, and after the end the count stops at 0 rather than going negative.
        Assert.Equal(new DateTime(2030, 3, 11), OkresModulu.OstatniDzien(koniec));
        Assert.True(OkresModulu.CzyWazny(koniec.AddMinutes(-1), koniec));
        Assert.False(OkresModulu.CzyWazny(koniec, koniec));
        Assert.Equal(2, OkresModulu.PozostaloDni(new DateTime(2030, 3, 10, 12, 0, 0, DateTimeKind.Utc), koniec));
        Assert.Equal(0, OkresModulu.PozostaloDni(koniec.AddDays(1), koniec));

        // A last sync 10 days in the future sets a floor for the current time, so a clock set back
        // cannot make a module period last longer.
        var licencja = new LicenseInfo { LastSyncAt = DateTime.UtcNow.AddDays(10) };
        Assert.True(OkresModulu.Teraz(licencja) >= licencja.LastSyncAt);
    }

    /// <summary>
    /// Spaces and a +48 prefix are accepted, and input without digits counts as empty. Five digits
    /// are too short and 16 too long, while +48 followed by 7 digits is the wrong length for that
    /// country. Repeated digits and the ascending run 123456789 are rejected as filler.
    /// </summary>
    [Theory]
    [InlineData("601 234 567", WerdyktTelefonu.WPorzadku)]
    [InlineData("+48 601 234 567", WerdyktTelefonu.WPorzadku)]
    [InlineData("", WerdyktTelefonu.Puste)]
    [InlineData("abc", WerdyktTelefonu.Puste)]
    [InlineData("60123", WerdyktTelefonu.ZaKrotki)]
    [InlineData("1234567890123456", WerdyktTelefonu.ZaDlugi)]
    [InlineData("+48 6012345", WerdyktTelefonu.ZlaDlugoscDlaKraju)]
    [InlineData("111 111 111", WerdyktTelefonu.Wypelniacz)]
    [InlineData("+48 123 456 789", WerdyktTelefonu.Wypelniacz)]
    public void NumerTelefonu_Sprawdz(string numer, WerdyktTelefonu oczekiwany)
    {
        Assert.Equal(oczekiwany, NumerTelefonu.Sprawdz(numer));
    }

    [Fact]
    public void TokenKonta_CzytaRodzajKontaZLadunku_ZlyTokenToNiePracownik()
    {
        // Encodes text as base64url without padding, the segment form of a JWT. The header and the
        // third segment only give the token its three dot-separated parts.
        static string Czesc(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        string naglowek = Czesc("{\"alg\":\"none\"}");

        // Only a payload whose konto value is pracownik gives true. Another value, an undecodable
        // payload, a JSON array, a string without dots and an empty string all give false.
        Assert.True(TokenKonta.JestKontemPracownika(naglowek + "." + Czesc("{\"konto\":\"pracownik\",\"sub\":\"7\"}") + ".x"));
        Assert.False(TokenKonta.JestKontemPracownika(naglowek + "." + Czesc("{\"konto\":\"wlasciciel\"}") + ".x"));
        Assert.False(TokenKonta.JestKontemPracownika(naglowek + ".%%%.x"));
        Assert.False(TokenKonta.JestKontemPracownika(naglowek + "." + Czesc("[1,2]") + ".x"));
        Assert.False(TokenKonta.JestKontemPracownika("bez-kropek"));
        Assert.False(TokenKonta.JestKontemPracownika(""));
    }
}
