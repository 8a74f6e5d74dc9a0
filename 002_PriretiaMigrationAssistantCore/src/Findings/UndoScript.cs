using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Priretia.MigrationAssistant.Core.Findings
{
    /// <summary>
    /// Skrypt cofający zapisów jednego przebiegu zadania.
    /// <para>
    /// Zbiera instrukcje odtwarzające i komentarze, a następnie zapisuje je na dysk
    /// jako skrypt SQL w otwartej transakcji.
    /// </para>
    /// </summary>
    public sealed class UndoScript
    {
        /// <summary>
        /// Revert statements and "--" comments share one list, in the order they were added, and
        /// that order is the order they run in.
        /// </summary>
        private readonly List<string> _instrukcje = new List<string>();
        private readonly object _zamek = new object();

        /// <summary>Katalog i identyfikatory nadajemy przy konstrukcji.</summary>
        public UndoScript(string idPrzebiegu, string idZadania, string katalogUndo)
        {
            IdPrzebiegu = idPrzebiegu ?? throw new ArgumentNullException(nameof(idPrzebiegu));
            IdZadania = idZadania ?? throw new ArgumentNullException(nameof(idZadania));
            KatalogUndo = katalogUndo ?? throw new ArgumentNullException(nameof(katalogUndo));
        }

        /// <summary>Identyfikator przebiegu (nazwa pliku).</summary>
        public string IdPrzebiegu { get; }

        /// <summary>ID zadania, którego dotyczy skrypt.</summary>
        public string IdZadania { get; }

        /// <summary>Katalog, do którego skrypt trafi na dysk.</summary>
        public string KatalogUndo { get; }

        /// <summary>Ile wpisów zebrano do tej pory.</summary>
        public int Liczba { get { lock (_zamek) return _instrukcje.Count; } }

        /// <summary>Ile instrukcji cofających ZMIANĘ — to bez komentarzy informacyjnych,
        /// które komunikat i UI pokazują osobno.</summary>
        public int LiczbaInstrukcji
        {
            // An entry counts as a comment only by its "--" prefix, so a statement whose text
            // starts with "--" is counted as a comment.
            get { lock (_zamek) return _instrukcje.FindAll(i => !JestKomentarzem(i)).Count; }
        }

        /// <summary>Ile wpisów to sam komentarz (np. co zostawiono bez zmian).</summary>
        public int LiczbaKomentarzy
        {
            get { lock (_zamek) return _instrukcje.FindAll(JestKomentarzem).Count; }
        }

        /// <summary>Jednowierszowy opis zawartości do okna:
        /// "3 instrukcji" albo "3 instrukcji + 2 komentarzy".</summary>
        public string OpisZawartosci
        {
            get
            {
                int instrukcji = LiczbaInstrukcji;
                int komentarzy = LiczbaKomentarzy;
                string opis = instrukcji.ToString(CultureInfo.InvariantCulture) + " instrukcji";
                if (komentarzy > 0)
                {
                    opis += " + " + komentarzy.ToString(CultureInfo.InvariantCulture) + " komentarzy";
                }
                return opis;
            }
        }

        /// <summary>Kopia zebranych instrukcji — bez dzielenia listy za zamkiem.</summary>
        public IReadOnlyList<string> Instrukcje
        {
            get { lock (_zamek) return _instrukcje.ToArray(); }
        }

        /// <summary>Przepisuje zebrane instrukcje do <paramref name="cel"/>.</summary>
        public void PrzepiszDo(UndoScript cel)
        {
            if (cel == null) { throw new ArgumentNullException(nameof(cel)); }
            // The copy is taken under the source's lock and added under the target's lock, so the
            // two locks are never held together.
            foreach (string i in Instrukcje)
            {
                lock (cel._zamek) { cel._instrukcje.Add(i); }
            }
        }

        /// <summary>Pełna ścieżka pliku skryptu.</summary>
        public string Sciezka => Path.Combine(KatalogUndo, IdPrzebiegu + "_" + BezpiecznaNazwa(IdZadania) + ".sql");

        /// <summary>
        /// Dopisuje instrukcję cofającą JEDEN zapis. Kontrakt R4: zapis bez
        /// instrukcji odtwarzającej jest niedozwolony — nie mamy na czym cofnąć.
        /// </summary>
        public void Dopisz(string sqlOdtwarzajacy)
        {
            if (string.IsNullOrWhiteSpace(sqlOdtwarzajacy))
            {
                throw new ArgumentException(
                    "Zapis bez skryptu cofającego jest niedozwolony (R4).",
                    nameof(sqlOdtwarzajacy));
            }
            lock (_zamek)
            {
                // Trailing whitespace is trimmed so that the "GO" added on save lands on its own
                // line directly after the statement.
                _instrukcje.Add(sqlOdtwarzajacy.TrimEnd());
            }
        }

        /// <summary>
        /// Komentarz informacyjny. <b>Nie jest instrukcją cofającą</b>. Pusty tekst jest
        /// pomijany, a znaki nowej linii zamieniane na spacje.
        /// </summary>
        public void DopiszKomentarz(string tekst)
        {
            if (string.IsNullOrWhiteSpace(tekst))
            {
                return;
            }
            lock (_zamek)
            {
                // Every line break ("\r\n", a lone "\r" or "\n") becomes a space, so the whole
                // text stays inside the comment.
                _instrukcje.Add("-- " + tekst.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
            }
        }

        /// <summary>
        /// Zapisuje skrypt na dysk w katalogu Undo. Zwraca ścieżkę, albo null jeśli
        /// nie dopisano ani jednego wpisu (nie ma czego zapisywać).
        /// Nadpisuje plik tego samego przebiegu — jedno zadanie = jeden plik.
        /// </summary>
        public string Zapisz()
        {
            string[] instrukcje;
            lock (_zamek)
            {
                // Without any entries no file is written, so an existing file from the same run
                // stays in place.
                if (_instrukcje.Count == 0)
                {
                    return null;
                }
                // The copy lets the file be built without holding the lock; entries added
                // meanwhile do not go into this file.
                instrukcje = _instrukcje.ToArray();
            }

            Directory.CreateDirectory(KatalogUndo);

            var sb = new StringBuilder();
            sb.AppendLine("-- Skrypt cofający — Asystent Migracji GT->nexo");
            sb.AppendLine("-- Uruchomienie : " + IdPrzebiegu);
            sb.AppendLine("-- Zadanie  : " + IdZadania);
            sb.AppendLine("-- Zapisano : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            // OpisZawartosci takes the lock again, so the counts may differ from the copy taken
            // earlier.
            sb.AppendLine("-- Zawartość: " + OpisZawartosci);
            sb.AppendLine("-- UWAGA: przed uruchomieniem sprawdź, czy baza jest w stanie po tym uruchomieniu.");
            sb.AppendLine("--");
            sb.AppendLine("-- !!! SKRYPT ZOSTAWIA OTWARTĄ TRANSAKCJĘ !!!");
            sb.AppendLine("-- Po uruchomieniu obejrzyj wynik i ZAWSZE domknij transakcję jedną z instrukcji");
            sb.AppendLine("-- z końca pliku: COMMIT TRANSACTION (zatwierdź) albo ROLLBACK TRANSACTION (odrzuć).");
            sb.AppendLine("-- Niedomknięta transakcja trzyma blokady na kartotekach GT i zawiesza okna Subiekta");
            sb.AppendLine("-- wszystkim pracującym na tej bazie.");
            sb.AppendLine();
            // There is no COMMIT at the end of the script: the operator decides after checking the
            // result of the SELECT @@TRANCOUNT below.
            sb.AppendLine("BEGIN TRANSACTION;");
            sb.AppendLine();
            foreach (string i in instrukcje)
            {
                sb.AppendLine(i);
                // GO comes after every statement but not after comments, so each revert runs as a
                // separate batch inside the one transaction.
                if (!i.StartsWith("--", StringComparison.Ordinal)) { sb.AppendLine("GO"); }
            }
            sb.AppendLine();
            sb.AppendLine("-- Kontrola: poniższe musi pokazać 1 (transakcja nadal otwarta).");
            // The expected 1 assumes none of the statements has committed or rolled back the
            // transaction.
            sb.AppendLine("SELECT @@TRANCOUNT AS OtwartychTransakcji;");
            sb.AppendLine("GO");
            sb.AppendLine();
            sb.AppendLine("-- Odkomentuj JEDNĄ z dwóch instrukcji i uruchom ją:");
            sb.AppendLine("-- COMMIT TRANSACTION;    -- zmiany zostają cofnięte na stałe");
            sb.AppendLine("-- ROLLBACK TRANSACTION;  -- rezygnacja, baza wraca do stanu sprzed tego skryptu");

            // Zapis w UTF-8 z BOM.
            File.WriteAllText(Sciezka, sb.ToString(), new UTF8Encoding(true));
            // The path is computed again from the same fields, so it is the same file that was
            // just written.
            return Sciezka;
        }

        /// <summary>Odróżnia komentarz informacyjny od instrukcji cofającej.</summary>
        private static bool JestKomentarzem(string wpis)
        {
            return wpis.StartsWith("--", StringComparison.Ordinal);
        }

        private static string BezpiecznaNazwa(string nazwa)
        {
            char[] t = nazwa.ToCharArray();
            char[] zakazane = Path.GetInvalidFileNameChars();
            for (int i = 0; i < t.Length; i++)
            {
                // Example: "Kontrahenci.Import" becomes "Kontrahenci-Import".
                if (Array.IndexOf(zakazane, t[i]) >= 0 || t[i] == '.')
                {
                    t[i] = '-';
                }
            }
            return new string(t);
        }
    }
}
