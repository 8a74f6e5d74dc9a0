using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Priretia.MigrationAssistant.Reporting;

namespace Priretia.MigrationAssistant.App.Bootstrap
{
    /// <summary>
    /// Zapamiętane hasło logowania SQL — zaszyfrowane DPAPI (<see cref="DataProtectionScope.CurrentUser"/>):
    /// plik jest nieczytelny poza tym kontem/komputerem. Plik obok
    /// <c>logowanie.txt</c>; błędy odczytu/zapisu kończą się pustym hasłem, nie wyjątkiem.
    /// </summary>
    public sealed class HasloSqlStore
    {
        private const string NazwaPliku = "haslo-sql.dat";
        /// <summary>
        /// Part of the DPAPI entropy; changing it makes every saved file undecryptable, so Wczytaj
        /// returns an empty password.
        /// </summary>
        private const string Sol = "Asystent Migracji GT->nexo / haslo SQL";

        private readonly string _sciezka;

        public HasloSqlStore(AppSettings ustawienia)
        {
            if (ustawienia == null)
            {
                throw new ArgumentNullException(nameof(ustawienia));
            }
            string katalog = string.IsNullOrWhiteSpace(ustawienia.KatalogDanych)
                ? ServiceCollectionExtensions.KatalogDomyslny()
                : ustawienia.KatalogDanych;
            // One file holds one password, so saving for another server–login pair overwrites the
            // previous one.
            _sciezka = Path.Combine(katalog, NazwaPliku);
        }

        /// <summary>Wczytuje i odszyfrowuje hasło dla pary serwer–login. Błąd odczytu/odszyfrowania → pusty tekst.</summary>
        public string Wczytaj(string serwer, string login)
        {
            try
            {
                if (!File.Exists(_sciezka))
                {
                    return string.Empty;
                }
                byte[] zaszyfrowane = File.ReadAllBytes(_sciezka);
                // An empty file is treated as no saved password rather than passed to Unprotect.
                if (zaszyfrowane.Length == 0)
                {
                    return string.Empty;
                }
                // Unprotect with entropy from another server–login pair throws
                // CryptographicException, which ends up as an empty password.
                byte[] jawne = ProtectedData.Unprotect(zaszyfrowane, Entropia(serwer, login), DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(jawne);
            }
            catch (CryptographicException)
            {
                return string.Empty; // plik uszkodzony albo z innego konta/komputera
            }
            catch (IOException)
            {
                return string.Empty;
            }
            catch (UnauthorizedAccessException)
            {
                return string.Empty;
            }
        }

        /// <summary>Szyfruje hasło DPAPI (konto + komputer) i zapisuje; pusty tekst — czyści plik.</summary>
        public void Zapisz(string serwer, string login, string haslo)
        {
            // An empty or null password deletes the file instead of storing an encrypted empty
            // string.
            if (string.IsNullOrEmpty(haslo))
            {
                Wyczysc();
                return;
            }
            try
            {
                // The data directory may not exist on first use.
                Directory.CreateDirectory(Path.GetDirectoryName(_sciezka));
                byte[] zaszyfrowane = ProtectedData.Protect(Encoding.UTF8.GetBytes(haslo), Entropia(serwer, login), DataProtectionScope.CurrentUser);
                File.WriteAllBytes(_sciezka, zaszyfrowane);
            }
            catch (CryptographicException)
            {
                // bez sejfu (np. brak profilu użytkownika) — hasło nie zostaje zapamiętane, okno działa dalej
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>Usuwa zapamiętane hasło.</summary>
        public void Wyczysc()
        {
            try
            {
                if (File.Exists(_sciezka))
                {
                    File.Delete(_sciezka);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Entropia DPAPI = stała + serwer + login (wielkość liter bez znaczenia). Inna para
        /// serwer/login → odszyfrowanie nie zadziała, więc hasło nie jest podstawiane dla innej pary.
        /// </summary>
        private static byte[] Entropia(string serwer, string login)
        {
            // Trimmed and upper-cased so spelling differences still match. Example: server " srv1
            // " and login "sa" give the suffix "|SRV1|SA".
            string zrodlo = Sol + "|" + (serwer ?? string.Empty).Trim().ToUpperInvariant() + "|" + (login ?? string.Empty).Trim().ToUpperInvariant();
            return Encoding.UTF8.GetBytes(zrodlo);
        }
    }
}
