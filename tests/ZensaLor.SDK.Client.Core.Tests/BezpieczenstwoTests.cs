/*
 * Checks the client security helpers. Encryption must round-trip under both the shared key and the
 * workstation key, with a fresh IV per call. Checksum comparison must tell an altered or missing
 * HMAC from a matching one, and the hardware fingerprint must stay the same between calls.
 */
using System.Security.Cryptography;
using ZensaLor.SDK.Client.Core.Security;
using Xunit;

namespace ZensaLor.SDK.Client.Core.Tests;

public class BezpieczenstwoTests
{
    [Fact]
    public void Szyfrowanie_TamIZPowrotem_KazdyZapisMaInnyIv()
    {
        const string tekst = "{\"licenseKey\":\"ABC-123\",\"zażółć\":\"gęślą jaźń\"}";
        byte[] a = EncryptionProvider.Encrypt(tekst, out byte[] ivA);
        byte[] b = EncryptionProvider.Encrypt(tekst, out byte[] ivB);

        Assert.Equal(tekst, EncryptionProvider.Decrypt(a, ivA));
        Assert.NotEqual(ivA, ivB);
        // Different IVs must also give different ciphertexts for the same text.
        Assert.NotEqual(a, b);

        byte[] s = EncryptionProvider.EncryptKluczemStanowiska(tekst, out byte[] ivS);
        Assert.Equal(tekst, EncryptionProvider.DecryptKluczemStanowiska(s, ivS));
        // A row written with the workstation key does not open with the shared key.
        Assert.ThrowsAny<Exception>(() => Assert.Equal(tekst, EncryptionProvider.Decrypt(s, ivS)));
    }

    [Fact]
    public void Szyfrowanie_ZmianaSzyfrogramuWykrytaPrzezSumeKontrolna()
    {
        byte[] szyfr = EncryptionProvider.Encrypt("tresc wiersza", out byte[] iv);
        byte[] hmac = HMACSHA256.HashData(System.Text.Encoding.UTF8.GetBytes("klucz"), szyfr);

        byte[] zmieniony = (byte[])szyfr.Clone();
        // Flipping one bit of the last byte must change the HMAC.
        zmieniony[^1] ^= 0x01;
        byte[] hmacZmienionego = HMACSHA256.HashData(System.Text.Encoding.UTF8.GetBytes("klucz"), zmieniony);

        // A clone has equal content but is a distinct array, so this checks content comparison;
        // null must compare unequal without throwing.
        Assert.True(PorownanieSumKontrolnych.Rowne(hmac, (byte[])hmac.Clone()));
        Assert.False(PorownanieSumKontrolnych.Rowne(hmac, hmacZmienionego));
        Assert.False(PorownanieSumKontrolnych.Rowne(hmac, null));
        // A 3-byte IV is expected to be rejected with a CryptographicException.
        Assert.Throws<CryptographicException>(() => EncryptionProvider.Decrypt(szyfr, new byte[3]));
    }

    [Fact]
    public void OdciskStanowiska_StalyIPelny()
    {
        var pierwszy = HardwareFingerprint.Generate();
        var drugi = HardwareFingerprint.Generate();

        Assert.Equal(pierwszy.HardwareId, drugi.HardwareId);
        Assert.Equal(pierwszy.HardwareId, HardwareFingerprint.GetFingerprintHash());
        // 64 uppercase hex digits, the length of a 32-byte hash written in hex.
        Assert.Matches("^[0-9A-F]{64}$", pierwszy.HardwareId);
        Assert.Equal(Environment.MachineName, pierwszy.MachineName);
    }
}
