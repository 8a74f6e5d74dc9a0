/*
 * Stores the login form fields as key=value lines and restores them. The file lives in
 * KatalogDanych, or in the default folder when that setting is blank. Wczytaj parses the lines
 * into a case-insensitive dictionary and maps known keys onto a DaneLogowania. Zapisz rewrites the
 * whole file using the same keys and value tokens, and Wyczysc deletes it. IO and access errors
 * are swallowed: reading then yields an empty form, while writing and deleting do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Priretia.MigrationAssistant.Reporting;

namespace Priretia.MigrationAssistant.App.Bootstrap
{
    /// <summary>
    /// Zapamiętane logowanie: serwer, baza, autentykacja, login SQL, operator GT,
    /// tryb wykonania i zgoda na zapamiętanie hasła — plik tekstowy klucz=wartość
    /// <c>logowanie.txt</c> w <see cref="AppSettings.KatalogDanych"/>. Bez haseł.
    /// </summary>
    public sealed class LogowanieStore
    {
        private const string NazwaPliku = "logowanie.txt";

        private readonly string _sciezka;

        public LogowanieStore(AppSettings ustawienia)
        {
            if (ustawienia == null)
            {
                throw new ArgumentNullException(nameof(ustawienia));
            }
            string katalog = string.IsNullOrWhiteSpace(ustawienia.KatalogDanych)
                ? ServiceCollectionExtensions.KatalogDomyslny()
                : ustawienia.KatalogDanych;
            // The path is fixed at construction, so later changes to KatalogDanych do not move the
            // file.
            _sciezka = Path.Combine(katalog, NazwaPliku);
        }

        /// <summary>Zapamiętane pola. Brak pliku albo błąd odczytu → pusty formularz.</summary>
        public DaneLogowania Wczytaj()
        {
            try
            {
                if (!File.Exists(_sciezka))
                {
                    return new DaneLogowania();
                }
                // Keys match regardless of case, so "SERWER=x" fills Serwer. When a key repeats,
                // the last line wins.
                var pola = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string wiersz in File.ReadAllLines(_sciezka))
                {
                    int znak = wiersz.IndexOf('=');
                    // A key must be non-empty, because the index must be above 0. Lines without
                    // '=', such as the '#' header, are skipped, and so are lines that start with
                    // '='.
                    if (znak > 0)
                    {
                        // The split is at the first '=', so a value may contain '='. For example,
                        // "baza=A=B" gives Baza "A=B". Both the key and the value are trimmed.
                        pola[wiersz.Substring(0, znak).Trim()] = wiersz.Substring(znak + 1).Trim();
                    }
                }
                // Any value other than "sql" for autentykacja, including a missing key, means
                // Windows authentication. The two flags are true only for "tak", in any case.
                return new DaneLogowania
                {
                    Serwer = Pole(pola, "serwer"),
                    Baza = Pole(pola, "baza"),
                    AutentykacjaWindows = !string.Equals(Pole(pola, "autentykacja"), "sql", StringComparison.OrdinalIgnoreCase),
                    Login = Pole(pola, "login"),
                    Operator = Pole(pola, "operator"),
                    TylkoAnaliza = string.Equals(Pole(pola, "tylkoAnaliza"), "tak", StringComparison.OrdinalIgnoreCase),
                    ZapamietajHaslo = string.Equals(Pole(pola, "zapamietajHaslo"), "tak", StringComparison.OrdinalIgnoreCase)
                };
            }
            catch (IOException)
            {
                // An unreadable file is treated as if there were no file: the form starts blank.
                return new DaneLogowania();
            }
            catch (UnauthorizedAccessException)
            {
                return new DaneLogowania();
            }
        }

        /// <summary>Zapisuje wszystkie pola formularza (bez haseł).</summary>
        public void Zapisz(DaneLogowania dane)
        {
            if (dane == null)
            {
                throw new ArgumentNullException(nameof(dane));
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_sciezka));
                // The tokens written here (windows/sql, tak/nie) are exactly the ones Wczytaj
                // recognises. Null fields are written as empty values.
                File.WriteAllLines(_sciezka, new[]
                {
                    "# Asystent Migracji GT→nexo — zapamiętane logowanie. Bez haseł.",
                    "serwer=" + (dane.Serwer ?? string.Empty),
                    "baza=" + (dane.Baza ?? string.Empty),
                    "autentykacja=" + (dane.AutentykacjaWindows ? "windows" : "sql"),
                    "login=" + (dane.Login ?? string.Empty),
                    "operator=" + (dane.Operator ?? string.Empty),
                    "tylkoAnaliza=" + (dane.TylkoAnaliza ? "tak" : "nie"),
                    "zapamietajHaslo=" + (dane.ZapamietajHaslo ? "tak" : "nie")
                });
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>Usuwa zapamiętane logowanie.</summary>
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

        private static string Pole(IDictionary<string, string> pola, string nazwa)
        {
            // A missing key yields an empty string rather than null, so fields loaded this way are
            // never null.
            return pola.TryGetValue(nazwa, out string wartosc) ? wartosc : string.Empty;
        }
    }
}
