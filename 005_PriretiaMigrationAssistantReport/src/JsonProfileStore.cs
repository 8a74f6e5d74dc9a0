/*
 * Saves and loads a RunProfile as an indented UTF-8 JSON file through Json.NET. One shared
 * settings object lets Wczytaj read back, in the same date format, what Zapisz wrote. Zapisz
 * creates the target folder and stamps the save time before writing. Wczytaj rejects a missing
 * file or one that deserializes to null, and fills an empty profile name from the file name.
 */
using System;
using System.IO;
using System.Text;
using Priretia.MigrationAssistant.Core.Execution;
using Newtonsoft.Json;

namespace Priretia.MigrationAssistant.Reporting
{
    /// <summary>
    /// Profil uruchomienia zapisany jako czytelny plik JSON — przeniesienie do innego stanowiska
    /// to skopiowanie pliku, bez środowiska uruchomieniowego.
    /// </summary>
    public sealed class JsonProfileStore : IProfileStore
    {
        /// <summary>
        /// Shared by writing and reading, so dates go out and come back as 'yyyy-MM-dd HH:mm:ss',
        /// which drops any sub-second part. Null properties are left out of the file.
        /// </summary>
        private static readonly JsonSerializerSettings Ustawienia = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            NullValueHandling = NullValueHandling.Ignore
        };

        public string Zapisz(RunProfile profil, string sciezka)
        {
            if (profil == null) { throw new ArgumentNullException(nameof(profil)); }
            if (string.IsNullOrWhiteSpace(sciezka))
            {
                throw new ArgumentException("Brak ścieżki profilu.", nameof(sciezka));
            }

            var katalog = Path.GetDirectoryName(sciezka);
            if (!string.IsNullOrEmpty(katalog)) { Directory.CreateDirectory(katalog); }

            // This sets the stamp on the caller's own profile object, so it stays there after
            // saving.
            profil.Zapisany = DateTime.Now;
            File.WriteAllText(sciezka, JsonConvert.SerializeObject(profil, Ustawienia),
                new UTF8Encoding(false));
            return sciezka;
        }

        public RunProfile Wczytaj(string sciezka)
        {
            if (string.IsNullOrWhiteSpace(sciezka) || !File.Exists(sciezka))
            {
                throw new FileNotFoundException("Nie znaleziono profilu uruchomienia.", sciezka);
            }

            var profil = JsonConvert.DeserializeObject<RunProfile>(File.ReadAllText(sciezka), Ustawienia);
            if (profil == null)
            {
                throw new InvalidOperationException($"Plik profilu {sciezka} jest pusty lub uszkodzony.");
            }
            if (string.IsNullOrWhiteSpace(profil.Nazwa))
            {
                // GetFileNameWithoutExtension strips only the last extension, so
                // 'baza1.etap1.json' gives the name 'baza1.etap1'.
                profil.Nazwa = Path.GetFileNameWithoutExtension(sciezka);
            }
            return profil;
        }

        /// <summary>Domyślna nazwa pliku profilu dla bieżącej bazy.</summary>
        public static string NazwaDomyslna(string baza)
        {
            // A blank database name falls back to 'przebieg': 'ABC' gives 'ABC.etap1.json', and
            // null or whitespace gives 'przebieg.etap1.json'.
            return $"{(string.IsNullOrWhiteSpace(baza) ? "przebieg" : baza)}.etap1.json";
        }
    }
}
