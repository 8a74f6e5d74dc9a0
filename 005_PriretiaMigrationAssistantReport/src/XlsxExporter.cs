/*
 * Writes task results into new XLSX workbooks with ClosedXML: an analysis goes on sheet 'Wynik'
 * and an execution on sheet 'Wykonanie', each followed by a 'Parametry' sheet. Both public methods
 * pick a default path when none is given, create its folder, add the sheets in order, save, and
 * return the path used. Each result sheet has a title block, a bold grey header row and one row
 * per record. Frozen rows keep the header in view.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using ClosedXML.Excel;

namespace Priretia.MigrationAssistant.Reporting
{
    /// <summary>Eksport wyników do XLSX przez ClosedXML — otwierany w Excelu przez operatora.</summary>
    public sealed class XlsxExporter : IXlsxExporter
    {
        public string EksportujAnalize(TaskDescriptor deskryptor, ITaskParameters parametry,
            AnalysisResult wynik, RunContext run, string sciezka = null)
        {
            if (deskryptor == null) { throw new ArgumentNullException(nameof(deskryptor)); }
            if (wynik == null) { throw new ArgumentNullException(nameof(wynik)); }

            if (string.IsNullOrWhiteSpace(sciezka))
            {
                // Without a path, the file goes to the run's 'raporty' folder, or to the current
                // directory when run is null.
                sciezka = SciezkaDomyslna(deskryptor, run);
            }

            var katalog = Path.GetDirectoryName(sciezka);
            // A bare file name has no directory part, so folder creation is skipped.
            if (!string.IsNullOrEmpty(katalog)) { Directory.CreateDirectory(katalog); }

            using (var workbook = new XLWorkbook())
            {
                // The result sheet is added before 'Parametry', so it is the first tab.
                ArkuszWyniku(workbook, deskryptor, wynik, run);
                ArkuszParametrow(workbook, parametry, run);
                workbook.SaveAs(sciezka);
            }
            return sciezka;
        }

        public string EksportujWykonanie(TaskDescriptor deskryptor, ITaskParameters parametry,
            ExecutionResult wynik, RunContext run, string sciezka = null)
        {
            if (deskryptor == null) { throw new ArgumentNullException(nameof(deskryptor)); }
            if (wynik == null) { throw new ArgumentNullException(nameof(wynik)); }

            if (string.IsNullOrWhiteSpace(sciezka))
            {
                // The 'wykonanie' kind goes into the file name, so an execution report does not
                // overwrite the analysis report of the same run and task.
                sciezka = SciezkaDomyslna(deskryptor, run, "wykonanie");
            }

            var katalog = Path.GetDirectoryName(sciezka);
            if (!string.IsNullOrEmpty(katalog)) { Directory.CreateDirectory(katalog); }

            using (var workbook = new XLWorkbook())
            {
                ArkuszWykonania(workbook, deskryptor, wynik, run);
                ArkuszParametrow(workbook, parametry, run);
                workbook.SaveAs(sciezka);
            }
            return sciezka;
        }

        private static void ArkuszWykonania(XLWorkbook workbook, TaskDescriptor deskryptor, ExecutionResult wynik,
            RunContext run)
        {
            var ws = workbook.Worksheets.Add("Wykonanie");

            ws.Cell(1, 1).Value = deskryptor.Nazwa;
            ws.Cell(1, 1).Style.Font.Bold = true;
            ws.Cell(2, 1).Value = $"Zadanie: {deskryptor.Id}";
            // Without a run this line is left empty, so the rows below keep their fixed positions.
            ws.Cell(3, 1).Value = run == null
                ? string.Empty
                : $"Uruchomienie: {run.IdPrzebiegu} · baza {run.Baza} · operator {run.Operator}";
            // CurrentCulture formats the seconds with the operator's decimal separator, and
            // {3:0.0} keeps one decimal, so 12.34 s shows as 12.3 or 12,3. In simulation the first
            // count is DoZmiany, the rows that would change.
            ws.Cell(4, 1).Value = string.Format(CultureInfo.CurrentCulture,
                wynik.Symulacja
                    ? "Do zmiany: {0} · pominiętych: {1} · błędnych: {2} · czas: {3:0.0} s"
                    : "Zmienionych: {0} · pominiętych: {1} · błędnych: {2} · czas: {3:0.0} s",
                wynik.DoZmiany,
                wynik.Pominietych,
                wynik.Blednych,
                wynik.CzasTrwania.TotalSeconds);
            ws.Cell(5, 1).Value = wynik.Symulacja
                ? "SYMULACJA — w bazie nie zmieniono ani jednego wiersza."
                : "Zapis wykonany na bazie.";
            ws.Cell(5, 1).Style.Font.Bold = true;
            // Rows 6 and 7 are written only when needed and otherwise stay blank; the table starts
            // at row 9 either way.
            if (wynik.Przerwane)
            {
                ws.Cell(6, 1).Value = "Uruchomienie przerwane przez operatora — lista jest niepełna.";
            }
            if (!string.IsNullOrEmpty(wynik.SciezkaUndo))
            {
                ws.Cell(7, 1).Value = $"Skrypt cofający: {wynik.SciezkaUndo}";
            }

            var wiersz = 9;
            // The first header is the descriptor's Obiekt value and labels the column filled with
            // each finding's Etykieta.
            var naglowki = new[] { deskryptor.Obiekt, "Los rekordu", "Powód / błąd" };
            for (var k = 0; k < naglowki.Length; k++)
            {
                var komorka = ws.Cell(wiersz, k + 1);
                komorka.Value = naglowki[k];
                komorka.Style.Font.Bold = true;
                komorka.Style.Fill.BackgroundColor = XLColor.LightGray;
            }

            wiersz++;
            foreach (var r in wynik.Rekordy)
            {
                // A record without a finding gets an empty first cell rather than failing.
                ws.Cell(wiersz, 1).Value = r.Finding == null ? string.Empty : r.Finding.Etykieta;
                ws.Cell(wiersz, 2).Value = OpisLosu(r.Los);
                ws.Cell(wiersz, 3).Value = r.Powod ?? string.Empty;
                wiersz++;
            }

            // Freezing nine rows keeps the title block and the header row in view while the
            // records scroll.
            ws.SheetView.FreezeRows(9);
            ws.Columns().AdjustToContents();
        }

        private static string OpisLosu(LosRekordu los)
        {
            // Any LosRekordu value other than the three named ones is shown as an error.
            switch (los)
            {
                case LosRekordu.Zmieniony:
                    return "zmieniony";
                case LosRekordu.Symulowany:
                    return "do zmiany (symulacja)";
                case LosRekordu.Pominiety:
                    return "pominięty";
                default:
                    return "błąd";
            }
        }

        /// <summary>
        /// Builds the name from the run id, or 'analiza' without a run, then an underscore, then
        /// the task id with dots turned into hyphens. For example, run 'R1' and task 'a.b' give
        /// 'R1_a-b.xlsx' under KatalogPrzebiegu\raporty.
        /// </summary>
        private static string SciezkaDomyslna(TaskDescriptor deskryptor, RunContext run)
        {
            var katalog = run == null
                ? Directory.GetCurrentDirectory()
                : Path.Combine(run.KatalogPrzebiegu, "raporty");

            var nazwa = $"{(run == null ? "analiza" : run.IdPrzebiegu)}" +
                        $"_{deskryptor.Id.Replace('.', '-')}.xlsx";
            return Path.Combine(katalog, nazwa);
        }

        /// <summary>
        /// Same folder rule, with the kind added after the run id. Run 'R1', kind 'wykonanie' and
        /// task 'a.b' give 'R1_wykonanie_a-b.xlsx'; without a run the name is 'wykonanie_a-b.xlsx'
        /// in the current directory.
        /// </summary>
        private static string SciezkaDomyslna(TaskDescriptor deskryptor, RunContext run, string rodzaj)
        {
            var katalog = run == null
                ? Directory.GetCurrentDirectory()
                : Path.Combine(run.KatalogPrzebiegu, "raporty");

            var nazwa = $"{(run == null ? rodzaj : run.IdPrzebiegu + "_" + rodzaj)}" +
                        $"_{deskryptor.Id.Replace('.', '-')}.xlsx";
            return Path.Combine(katalog, nazwa);
        }

        private static void ArkuszWyniku(XLWorkbook workbook, TaskDescriptor deskryptor, AnalysisResult wynik,
            RunContext run)
        {
            var ws = workbook.Worksheets.Add("Wynik");

            ws.Cell(1, 1).Value = deskryptor.Nazwa;
            ws.Cell(1, 1).Style.Font.Bold = true;
            ws.Cell(2, 1).Value = $"Zadanie: {deskryptor.Id}";
            ws.Cell(3, 1).Value = run == null
                ? string.Empty
                : $"Uruchomienie: {run.IdPrzebiegu} · baza {run.Baza} · operator {run.Operator}";
            ws.Cell(4, 1).Value = string.Format(CultureInfo.CurrentCulture,
                "Kandydatów: {0} · zatwierdzonych: {1} · z ostrzeżeniem: {2} · wykluczonych: {3} · " +
                "przeskanowano: {4}",
                wynik.Kandydatow,
                wynik.Zatwierdzonych,
                wynik.ZOstrzezeniem,
                wynik.Wykluczonych,
                wynik.PrzeskanowanoRekordow);
            if (!string.IsNullOrEmpty(wynik.Komunikat))
            {
                ws.Cell(5, 1).Value = wynik.Komunikat;
            }

            var wiersz = 7;
            // Column names are copied once, so the header and every data row use the same order
            // and count.
            var kolumny = wynik.Kolumny.ToArray();
            var naglowki = new System.Collections.Generic.List<string> { "Zatwierdzone" };
            naglowki.AddRange(kolumny);
            naglowki.Add("Akcja");
            // The Ocena column exists only when PokazOcene is set. The row loop checks the same
            // flag, so cells stay under their headers.
            if (wynik.PokazOcene) { naglowki.Add("Ocena"); }
            naglowki.Add("Waga");

            for (var k = 0; k < naglowki.Count; k++)
            {
                var komorka = ws.Cell(wiersz, k + 1);
                komorka.Value = naglowki[k];
                komorka.Style.Font.Bold = true;
                komorka.Style.Fill.BackgroundColor = XLColor.LightGray;
            }

            wiersz++;
            foreach (var f in wynik.Findings)
            {
                ws.Cell(wiersz, 1).Value = f.Zatwierdzone ? "tak" : "nie";
                for (var k = 0; k < kolumny.Length; k++)
                {
                    // A finding without this column leaves wartosc at its default, and that
                    // default is still passed to FormatWartosci.Tekst.
                    f.Kolumny.TryGetValue(kolumny[k], out var wartosc);
                    ws.Cell(wiersz, 2 + k).Value = FormatWartosci.Tekst(wartosc, kolumny[k]);
                }

                // The trailing columns start after the data columns. With three data columns,
                // Akcja goes to column 5, Ocena to 6 when shown, and Waga to 6 or 7.
                var k2 = 2 + kolumny.Length;
                ws.Cell(wiersz, k2++).Value = f.Akcja;
                if (wynik.PokazOcene) { ws.Cell(wiersz, k2++).Value = f.Ocena; }
                ws.Cell(wiersz, k2).Value = OpisWagi(f.Waga);
                wiersz++;
            }

            // Seven frozen rows cover the title block, the optional message on row 5 and the
            // header on row 7.
            ws.SheetView.FreezeRows(7);
            ws.Columns().AdjustToContents();
        }

        private static void ArkuszParametrow(XLWorkbook workbook, ITaskParameters parametry, RunContext run)
        {
            var ws = workbook.Worksheets.Add("Parametry");
            ws.Cell(1, 1).Value = "Parametr";
            ws.Cell(1, 2).Value = "Wartość";
            ws.Range(1, 1, 1, 2).Style.Font.Bold = true;

            var wiersz = 2;
            // ParameterInspector.Opisz supplies one label and one text per described parameter,
            // starting in row 2 under the header.
            foreach (var opis in ParameterInspector.Opisz(parametry))
            {
                ws.Cell(wiersz, 1).Value = opis.Etykieta;
                ws.Cell(wiersz, 2).Value = opis.Tekst(parametry);
                wiersz++;
            }

            if (run != null)
            {
                // One blank row separates the run details. Each wiersz++ moves on after the label
                // is written, so wiersz - 1 puts the value on the same row. With three parameters
                // in rows 2 to 4, the date lands in row 6 and the backup line in row 7.
                wiersz++;
                ws.Cell(wiersz++, 1).Value = "Data odniesienia";
                ws.Cell(wiersz - 1, 2).Value = run.DataOdniesienia.ToString("yyyy-MM-dd",
                    CultureInfo.InvariantCulture);
                ws.Cell(wiersz++, 1).Value = "Kopia bazy potwierdzona";
                // Shows the backup description when the backup was confirmed, otherwise the word
                // 'nie'.
                ws.Cell(wiersz - 1, 2).Value = run.KopiaPotwierdzona ? run.PotwierdzonaKopiaOpis : "nie";
            }

            ws.Columns().AdjustToContents();
        }

        private static string OpisWagi(Severity waga)
        {
            // Ostrzezenie and Wykluczony get their own labels; every other Severity value shows as
            // 'czysty'.
            switch (waga)
            {
                case Severity.Ostrzezenie:
                    return "ostrzeżenie";
                case Severity.Wykluczony:
                    return "wykluczony";
                default:
                    return "czysty";
            }
        }
    }
}
