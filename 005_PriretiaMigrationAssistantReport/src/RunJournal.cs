/*
 * Keeps a journal of task runs in one SQLite table. The constructor makes the folder and the
 * schema. ZapiszAnalize inserts one row per analysis and returns its row id, and ZapiszWykonanie
 * later fills the execution columns of that same row by that id, so the insert must come first.
 * Ostatnie reads rows back newest first into WpisDziennika objects. Each operation opens and
 * disposes its own connection, and timestamps are stored as local-time text in one fixed invariant
 * format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Reporting
{
    /// <summary>Pojedynczy wpis dziennika — jeden przebieg (analiza albo wykonanie) zadania.</summary>
    public sealed class WpisDziennika
    {
        public long Id { get; set; }

        public string IdPrzebiegu { get; set; }

        public string Serwer { get; set; }

        public string Baza { get; set; }

        public string Operator { get; set; }

        public string IdZadania { get; set; }

        public string NazwaZadania { get; set; }

        public string Parametry { get; set; }

        /// <summary>
        /// Ostatnie sets this to DateTime.MinValue when the stored text is NULL or cannot be
        /// parsed.
        /// </summary>
        public DateTime Rozpoczeto { get; set; }

        /// <summary>
        /// Null until ZapiszWykonanie has written the row, and also when the stored text cannot be
        /// parsed.
        /// </summary>
        public DateTime? Zakonczono { get; set; }

        public int Kandydatow { get; set; }

        public int Zatwierdzonych { get; set; }

        public int Zmienionych { get; set; }

        public int Pominietych { get; set; }

        public int Blednych { get; set; }

        /// <summary>
        /// Stored as integer 1 or 0; when read back, any non-zero value means true.
        /// </summary>
        public bool Symulacja { get; set; }

        public string KopiaBazy { get; set; }

        public string SciezkaUndo { get; set; }
    }

    /// <summary>
    /// Dziennik uruchomień zapisywany w pliku SQLite.
    /// </summary>
    public sealed class RunJournal : IRunJournal
    {
        /// <summary>
        /// Built once from the path. Every Otworz call opens a fresh connection from it.
        /// </summary>
        private readonly string _connectionString;

        public RunJournal(string sciezkaBazy)
        {
            if (string.IsNullOrWhiteSpace(sciezkaBazy))
            {
                throw new ArgumentException("Brak ścieżki dziennika.", nameof(sciezkaBazy));
            }

            SciezkaBazy = sciezkaBazy;

            var katalog = Path.GetDirectoryName(sciezkaBazy);
            if (!string.IsNullOrEmpty(katalog)) { Directory.CreateDirectory(katalog); }

            // FailIfMissing = false lets the first connection create the SQLite file when it does
            // not exist yet.
            _connectionString = new SQLiteConnectionStringBuilder
            {
                DataSource = sciezkaBazy,
                Version = 3,
                FailIfMissing = false,
                DateTimeFormat = SQLiteDateFormats.ISO8601
            }.ConnectionString;

            // The schema is made in the constructor, so a journal object is ready to write as soon
            // as it exists. The IF NOT EXISTS clauses let this run again harmlessly on an existing
            // file.
            Utworz();
        }

        public string SciezkaBazy { get; }

        public long ZapiszAnalize(RunContext run, TaskDescriptor deskryptor, string opisParametrow,
            AnalysisResult wynik)
        {
            if (run == null) { throw new ArgumentNullException(nameof(run)); }
            if (deskryptor == null) { throw new ArgumentNullException(nameof(deskryptor)); }

            using (var conn = Otworz())
            using (var cmd = conn.CreateCommand())
            {
                // The INSERT and the SELECT of last_insert_rowid run in one command on one
                // connection. last_insert_rowid is per connection, so a separate Otworz call would
                // not return this row's id.
                cmd.CommandText = @"
INSERT INTO przebiegi
    (id_przebiegu, serwer, baza, operator, id_zadania, nazwa_zadania, parametry,
     rozpoczeto, kandydatow, zatwierdzonych, kopia_bazy)
VALUES
    (@id_przebiegu, @serwer, @baza, @operator, @id_zadania, @nazwa_zadania, @parametry,
     @rozpoczeto, @kandydatow, @zatwierdzonych, @kopia_bazy);
SELECT last_insert_rowid();";

                cmd.Parameters.AddWithValue("@id_przebiegu", run.IdPrzebiegu);
                cmd.Parameters.AddWithValue("@serwer", run.Serwer ?? string.Empty);
                cmd.Parameters.AddWithValue("@baza", run.Baza ?? string.Empty);
                cmd.Parameters.AddWithValue("@operator", run.Operator ?? string.Empty);
                cmd.Parameters.AddWithValue("@id_zadania", deskryptor.Id);
                cmd.Parameters.AddWithValue("@nazwa_zadania", deskryptor.Nazwa ?? string.Empty);
                cmd.Parameters.AddWithValue("@parametry", opisParametrow ?? string.Empty);
                cmd.Parameters.AddWithValue("@rozpoczeto", Tekst(DateTime.Now));
                // A null analysis result is recorded as zero candidates and zero approved rather
                // than being rejected.
                cmd.Parameters.AddWithValue("@kandydatow", wynik?.Kandydatow ?? 0);
                cmd.Parameters.AddWithValue("@zatwierdzonych", wynik?.Zatwierdzonych ?? 0);
                cmd.Parameters.AddWithValue("@kopia_bazy", run.PotwierdzonaKopiaOpis ?? string.Empty);

                var id = cmd.ExecuteScalar();
                // ExecuteScalar returns the rowid boxed. Convert.ToInt64 turns it into the id that
                // the caller later passes to ZapiszWykonanie.
                return Convert.ToInt64(id, CultureInfo.InvariantCulture);
            }
        }

        public void ZapiszWykonanie(long idWpisu, ExecutionResult wynik, bool symulacja)
        {
            if (wynik == null) { throw new ArgumentNullException(nameof(wynik)); }

            using (var conn = Otworz())
            using (var cmd = conn.CreateCommand())
            {
                // Only the execution columns are set, so the analysis counts written earlier stay
                // as they were. An id that matches no row updates nothing and raises no error.
                cmd.CommandText = @"
UPDATE przebiegi SET
    zakonczono   = @zakonczono,
    zmienionych  = @zmienionych,
    pominietych  = @pominietych,
    blednych     = @blednych,
    symulacja    = @symulacja,
    sciezka_undo = @sciezka_undo
WHERE id = @id;";

                cmd.Parameters.AddWithValue("@zakonczono", Tekst(DateTime.Now));
                cmd.Parameters.AddWithValue("@zmienionych", wynik.Zmienionych);
                cmd.Parameters.AddWithValue("@pominietych", wynik.Pominietych);
                cmd.Parameters.AddWithValue("@blednych", wynik.Blednych);
                // The flag is kept as 1 or 0 to fit the INTEGER column.
                cmd.Parameters.AddWithValue("@symulacja", symulacja ? 1 : 0);
                cmd.Parameters.AddWithValue("@sciezka_undo", wynik.SciezkaUndo ?? string.Empty);
                cmd.Parameters.AddWithValue("@id", idWpisu);

                cmd.ExecuteNonQuery();
            }
        }

        public IReadOnlyList<WpisDziennika> Ostatnie(int ile)
        {
            // Zero or negative counts fall back to 50, so Ostatnie(0) returns at most the 50
            // newest rows.
            if (ile <= 0) { ile = 50; }

            var wynik = new List<WpisDziennika>();
            using (var conn = Otworz())
            using (var cmd = conn.CreateCommand())
            {
                // Newest first relies on AUTOINCREMENT ids growing with each insert. The column
                // order in this SELECT fixes the ordinal indexes read below.
                cmd.CommandText = "SELECT id, id_przebiegu, serwer, baza, operator, id_zadania, nazwa_zadania, parametry," +
                    "        rozpoczeto, zakonczono, kandydatow, zatwierdzonych, zmienionych, pominietych," +
                    "        blednych, symulacja, kopia_bazy, sciezka_undo FROM przebiegi ORDER BY id DESC LIMIT @ile;";
                cmd.Parameters.AddWithValue("@ile", ile);

                using (var czytnik = cmd.ExecuteReader())
                {
                    while (czytnik.Read())
                    {
                        // Counter columns hold their default 0 until ZapiszWykonanie writes them,
                        // so GetInt32 finds a value. Nullable text goes through Tekst, and the two
                        // time columns go through Data.
                        wynik.Add(new WpisDziennika
                        {
                            Id = czytnik.GetInt64(0),
                            IdPrzebiegu = czytnik.GetString(1),
                            Serwer = Tekst(czytnik, 2),
                            Baza = Tekst(czytnik, 3),
                            Operator = Tekst(czytnik, 4),
                            IdZadania = czytnik.GetString(5),
                            NazwaZadania = Tekst(czytnik, 6),
                            Parametry = Tekst(czytnik, 7),
                            Rozpoczeto = Data(czytnik, 8) ?? DateTime.MinValue,
                            Zakonczono = Data(czytnik, 9),
                            Kandydatow = czytnik.GetInt32(10),
                            Zatwierdzonych = czytnik.GetInt32(11),
                            Zmienionych = czytnik.GetInt32(12),
                            Pominietych = czytnik.GetInt32(13),
                            Blednych = czytnik.GetInt32(14),
                            Symulacja = czytnik.GetInt32(15) != 0,
                            KopiaBazy = Tekst(czytnik, 16),
                            SciezkaUndo = Tekst(czytnik, 17)
                        });
                    }
                }
            }
            return wynik;
        }

        private void Utworz()
        {
            using (var conn = Otworz())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = SqlSchemat;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns an already open connection that the caller owns and must dispose; each caller
        /// here wraps it in using.
        /// </summary>
        private SQLiteConnection Otworz()
        {
            var conn = new SQLiteConnection(_connectionString);
            conn.Open();
            return conn;
        }

        private static string Tekst(DateTime czas)
        {
            // Uses invariant culture with fixed-width fields, so the stored text does not depend
            // on the operator's locale and sorts as text in time order.
            return czas.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string Tekst(IDataRecord czytnik, int indeks)
        {
            // Maps SQL NULL to a null string.
            return czytnik.IsDBNull(indeks) ? null : czytnik.GetString(indeks);
        }

        private static DateTime? Data(IDataRecord czytnik, int indeks)
        {
            // NULL gives null. Text that DateTime.TryParse cannot read also gives null instead of
            // an exception.
            if (czytnik.IsDBNull(indeks)) { return null; }
            return DateTime.TryParse(czytnik.GetString(indeks), CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var wynik)
                ? wynik
                : (DateTime?)null;
        }

        /// <summary>
        /// Counters default to 0, so a row written only by ZapiszAnalize shows zero execution
        /// counts and a NULL zakonczono until it is updated. id is the key that ZapiszWykonanie
        /// updates by.
        /// </summary>
        private const string SqlSchemat =
@"
CREATE TABLE IF NOT EXISTS przebiegi (
    id             INTEGER PRIMARY KEY AUTOINCREMENT,
    id_przebiegu   TEXT NOT NULL,
    serwer         TEXT,
    baza           TEXT,
    operator       TEXT,
    id_zadania     TEXT NOT NULL,
    nazwa_zadania  TEXT,
    parametry      TEXT,
    rozpoczeto     TEXT NOT NULL,
    zakonczono     TEXT,
    kandydatow     INTEGER DEFAULT 0,
    zatwierdzonych INTEGER DEFAULT 0,
    zmienionych    INTEGER DEFAULT 0,
    pominietych    INTEGER DEFAULT 0,
    blednych       INTEGER DEFAULT 0,
    symulacja      INTEGER DEFAULT 0,
    kopia_bazy     TEXT,
    sciezka_undo   TEXT
);
CREATE INDEX IF NOT EXISTS ix_przebiegi_przebieg ON przebiegi (id_przebiegu);
CREATE INDEX IF NOT EXISTS ix_przebiegi_zadanie  ON przebiegi (id_zadania);";
    }
}
