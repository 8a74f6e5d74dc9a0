using System;
using System.Data;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Core.Execution
{
    /// <summary>
    /// Zapis SQL zadania z instrukcją odwrotną (R4). Zapisu bez instrukcji cofającej nie da się utworzyć.
    /// </summary>
    public sealed class SqlWrite
    {
        public SqlWrite(string sql, string undoSql, string opis = null, object parametry = null)
        {
            // Both statements are checked with IsNullOrWhiteSpace, so a string of spaces counts as
            // missing and the write cannot be constructed.
            if (string.IsNullOrWhiteSpace(sql))
                throw new ArgumentException("Zapis bez treści SQL.", nameof(sql));
            // The undo statement is mandatory: without it the constructor throws, so every
            // SqlWrite in existence carries a way back.
            if (string.IsNullOrWhiteSpace(undoSql))
                throw new ArgumentException(
                    "Zapis SQL musi podać instrukcję cofającą (R4). Jeśli zmiany nie da się cofnąć, zadanie nie ma prawa jej wykonać.",
                    nameof(undoSql));

            this.Sql = sql;
            this.UndoSql = undoSql;
            this.Opis = opis;
            this.Parametry = parametry;
        }

        /// <summary>Instrukcja zapisu — <c>UPDATE</c>/<c>INSERT</c>/<c>DELETE</c>; parametry jako <c>@nazwa</c>.</summary>
        public string Sql { get; }

        /// <summary>Instrukcja cofająca zapis (R4).</summary>
        public string UndoSql { get; }

        /// <summary>Krótki opis zapisu do dziennika.</summary>
        public string Opis { get; }

        /// <summary>Obiekt nazwanych parametrów do wykonania.</summary>
        public object Parametry { get; }
    }

    /// <summary>
    /// Stan kopii bazy podmiotu (R6) — zadanie zapisujące nie wykonuje się bez potwierdzonej kopii.
    /// </summary>
    public sealed class KopiaBazyInfo
    {
        /// <summary>
        /// All values are taken as given; Znaleziona is not derived from the other fields.
        /// </summary>
        public KopiaBazyInfo(bool znaleziona, string nazwaPliku, DateTime? data, long rozmiarBajtow, string serwer)
        {
            Znaleziona = znaleziona;
            NazwaPliku = nazwaPliku;
            Data = data;
            RozmiarBajtow = rozmiarBajtow;
            Serwer = serwer;
        }

        /// <summary>
        /// False when no backup was found in history; Brak builds that state with no file, no date
        /// and size 0.
        /// </summary>
        public bool Znaleziona { get; }

        /// <summary>Nazwa pliku kopii; <c>null</c>, gdy w historii msdb nie ma kopii tej bazy.</summary>
        public string NazwaPliku { get; }

        public DateTime? Data { get; }

        /// <summary>Rozmiar kopii w bajtach; <c>0</c>, gdy nieznany.</summary>
        public long RozmiarBajtow { get; }
        public string Serwer { get; }

        /// <summary>Wiek kopii w godzinach; <see cref="double.MaxValue"/>, gdy nieznany.</summary>
        public double WiekGodzin => Data.HasValue ? (DateTime.Now - Data.Value).TotalHours : double.MaxValue;

        public string RozmiarTekst
        {
            get
            {
                // Zero or negative size means unknown and shows as "?".
                if (RozmiarBajtow <= 0) return "?";
                // Binary units: 1073741824 bytes gives "1.0 GB"; 524288000 bytes is under 1 GB and
                // gives "500 MB". The number format follows the current culture.
                double gb = RozmiarBajtow / 1024.0 / 1024 / 1024;
                return gb >= 1 ? gb.ToString("0.0") + " GB" : (RozmiarBajtow / 1024.0 / 1024).ToString("0") + " MB";
            }
        }

        /// <summary>Opis do dziennika i komunikatu.</summary>
        public string Opis => !Znaleziona
            ? "brak kopii w historii msdb"
            : NazwaPliku + " (" + RozmiarTekst + (Data.HasValue ? ", " + Data.Value.ToString("yyyy-MM-dd HH:mm") : string.Empty)
              + (string.IsNullOrEmpty(Serwer) ? string.Empty : ", " + Serwer) + ")";

        /// <summary>
        /// Keeps the server name so the message can still say where the backup was looked for.
        /// </summary>
        public static KopiaBazyInfo Brak(string serwer) => new KopiaBazyInfo(false, null, null, 0, serwer);

        public override string ToString() => Opis;
    }

    /// <summary>Rzucane przy nieudanej bramie kopii — wyjątek niesie bazę i stan kopii.</summary>
    public sealed class BrakPotwierdzeniaKopiiException : InvalidOperationException
    {
        /// <summary>
        /// The message is built before the properties are set and tolerates a null backup state,
        /// shown as "nieznana".
        /// </summary>
        public BrakPotwierdzeniaKopiiException(string baza, KopiaBazyInfo kopia)
            : base("Zadanie zapisujące wymaga potwierdzonej kopii bazy " + baza + ". Ostatnia kopia: " + (kopia == null ? "nieznana" : kopia.Opis) + ".")
        {
            Baza = baza;
            Kopia = kopia;
        }

        public string Baza { get; }

        /// <summary>Zastany stan kopii; <c>null</c>, gdy jej sprawdzenie nie dało się wykonać.</summary>
        public KopiaBazyInfo Kopia { get; }
    }

    /// <summary>Wpis dziennika — jedna linijka w podglądzie.</summary>
    public sealed class LogWpis
    {
        public LogWpis(DateTime czas, LogPoziom poziom, string idZadania, string komunikat)
        {
            Czas = czas;
            Poziom = poziom;
            IdZadania = idZadania;
            Komunikat = komunikat;
        }

        public DateTime Czas { get; }
        public LogPoziom Poziom { get; }

        /// <summary><c>null</c> dla zdarzeń przebiegu (start / zakończenie / przerwanie).</summary>
        public string IdZadania { get; }
        public string Komunikat { get; }
        /// <summary>
        /// Any level other than Ok, Wrn or Err falls through to "INF".
        /// </summary>
        public string Znacznik => Poziom == LogPoziom.Ok ? "OK" : Poziom == LogPoziom.Wrn ? "WRN" : Poziom == LogPoziom.Err ? "ERR" : "INF";
        public override string ToString() => Czas.ToString("HH:mm:ss") + " " + Znacznik + " " + Komunikat;
    }

    /// <summary>Skróty wołane z zadania. Null-safe: zadanie nie musi sprawdzać, czy dostało dziennik.</summary>
    public static class TaskLoggerExtensions
    {
        /// <summary>
        /// These wrappers skip the call when the logger is null, so tasks may log without a null
        /// check.
        /// </summary>
        public static void Inf(this ITaskLogger log, string komunikat) { if (log != null) log.Zapisz(LogPoziom.Inf, komunikat); }
        public static void Ok(this ITaskLogger log, string komunikat) { if (log != null) log.Zapisz(LogPoziom.Ok, komunikat); }
        public static void Wrn(this ITaskLogger log, string komunikat) { if (log != null) log.Zapisz(LogPoziom.Wrn, komunikat); }
        public static void Err(this ITaskLogger log, string komunikat) { if (log != null) log.Zapisz(LogPoziom.Err, komunikat); }
    }

    /// <summary>
    /// Rzucane, gdy analiza nie zgadza się z bieżącym stanem — z tekstem przygotowanym dla operatora.
    /// </summary>
    public sealed class AnalizaNiewaznaException : InvalidOperationException
    {
        public AnalizaNiewaznaException(string komunikat) : base(komunikat) { }
    }

    /// <summary>
    /// Rzucane, gdy parametry zadania nie przechodzą walidacji — z wynikiem do pokazania przy polach formularza.
    /// </summary>
    public sealed class ParametryNiepoprawneException : InvalidOperationException
    {
        /// <summary>
        /// The message reads wynik.Komunikat directly, so wynik must not be null or the constructor
        /// itself throws.
        /// </summary>
        public ParametryNiepoprawneException(string idZadania, ValidationResult wynik)
            : base("Parametry zadania " + idZadania + " są niepoprawne: " + wynik.Komunikat)
        {
            IdZadania = idZadania;
            Wynik = wynik;
        }

        public string IdZadania { get; }
        public ValidationResult Wynik { get; }
    }

    /// <summary>Odcisk parametrów zadania — SHA-256 z postaci kanonicznej „typ|nazwa=wartość|…”, oraz czytelny opis parametrów.</summary>
    public static class ParametersFingerprint
    {
        /// <summary>Odcisk parametrów — SHA-256 postaci kanonicznej, zapisany szesnastkowo.</summary>
        public static string Policz(ITaskParameters parametry)
        {
            // The same parameter type with the same field texts always gives the same hash, so a
            // stored fingerprint can tell whether a result was computed for the current
            // parameters.
            string kanoniczny = Kanonicznie(parametry);
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(kanoniczny));
                var sb = new System.Text.StringBuilder(hash.Length * 2);
                // Lower-case hex with invariant culture: 32 bytes become 64 characters.
                foreach (byte b in hash) sb.Append(b.ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                return sb.ToString();
            }
        }

        /// <summary>Czytelny opis do podglądu parametrów: „etykieta: wartość”, rozdzielone przez «·».</summary>
        public static string Opis(ITaskParameters parametry)
        {
            // Null parameters give an empty description, while the canonical form uses its own
            // marker text instead.
            if (parametry == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            foreach (var opis in ParameterInspector.Opisz(parametry))
            {
                if (sb.Length > 0) sb.Append(" · ");
                sb.Append(opis.Etykieta).Append(": ").Append(opis.Tekst(parametry));
            }
            return sb.ToString();
        }

        /// <summary>Postać kanoniczna: pełna nazwa typu parametrów, potem „|nazwa=wartość” dla każdego pola.</summary>
        private static string Kanonicznie(ITaskParameters parametry)
        {
            // Null parameters still get a fixed canonical text, so Policz returns a hash rather
            // than failing.
            if (parametry == null) return "(brak parametrów)";
            // The full type name leads, so two parameter types with identical fields hash
            // differently.
            var sb = new System.Text.StringBuilder(parametry.GetType().FullName);
            foreach (var opis in ParameterInspector.Opisz(parametry))
                sb.Append('|').Append(opis.Nazwa).Append('=').Append(opis.Tekst(parametry));
            return sb.ToString();
        }
    }
}
