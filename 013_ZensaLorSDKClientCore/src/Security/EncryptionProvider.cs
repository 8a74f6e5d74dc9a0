using System;
using System.Security.Cryptography;
using System.Text;

namespace ZensaLor.SDK.Client.Core.Security
{
    /// <summary>
    /// Szyfrowanie AES-256-CBC wierszy pamięci SDK w bazie firmy. Każdy zapis dostaje nowy,
    /// losowy IV, zapisywany obok szyfrogramu. <see cref="Encrypt"/> używa klucza SDK, wspólnego
    /// dla stanowisk tej samej bazy; <see cref="EncryptKluczemStanowiska"/> klucza związanego z
    /// odciskiem stanowiska, więc wiersz odczyta tylko komputer, który go zapisał.
    /// Integralność sprawdzają wywołujący (HMAC nad szyfrogramem).
    /// </summary>
    public static class EncryptionProvider
    {
        private const string ZiarnoKlucza = "ZensaLor.SDK.Client.Core/pamiec-licencji/v1";

        private static readonly Lazy<byte[]> KluczWspolny = new Lazy<byte[]>(() => Klucz(ZiarnoKlucza));

        private static readonly Lazy<byte[]> KluczStanowiska =
            new Lazy<byte[]>(() => Klucz(ZiarnoKlucza + "|" + HardwareFingerprint.GetFingerprintHash()));

        public static byte[] Encrypt(string tekst, out byte[] iv) => Szyfruj(tekst, KluczWspolny.Value, out iv);

        public static string Decrypt(byte[] szyfrogram, byte[] iv) => Odszyfruj(szyfrogram, iv, KluczWspolny.Value);

        public static byte[] EncryptKluczemStanowiska(string tekst, out byte[] iv) => Szyfruj(tekst, KluczStanowiska.Value, out iv);

        public static string DecryptKluczemStanowiska(byte[] szyfrogram, byte[] iv) => Odszyfruj(szyfrogram, iv, KluczStanowiska.Value);

        private static byte[] Szyfruj(string tekst, byte[] klucz, out byte[] iv)
        {
            if (tekst == null)
            {
                throw new ArgumentNullException(nameof(tekst));
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = klucz;
                aes.GenerateIV();
                iv = aes.IV;
                return aes.EncryptCbc(Encoding.UTF8.GetBytes(tekst), iv, PaddingMode.PKCS7);
            }
        }

        private static string Odszyfruj(byte[] szyfrogram, byte[] iv, byte[] klucz)
        {
            if (szyfrogram == null)
            {
                throw new ArgumentNullException(nameof(szyfrogram));
            }

            if (iv == null || iv.Length != 16)
            {
                throw new CryptographicException("Nieprawidłowy wektor IV.");
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = klucz;
                return Encoding.UTF8.GetString(aes.DecryptCbc(szyfrogram, iv, PaddingMode.PKCS7));
            }
        }

        private static byte[] Klucz(string ziarno)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(ziarno));
            }
        }
    }
}
