/*
 * Finds non-one-time contractor cards whose kh_Rodzaj is 3 or NULL and gives them a new kind
 * through the SQL update base class. The analysis query counts, for each card as payer, documents
 * of the types it labels as sales and as purchases. Ocen and NoweWartosci both derive the kind
 * from those counts with TypZHistorii, so the preview label and the written value agree. A result
 * of -1 means no history and falls back to TypDomyslny. StareWartosci returns the kh_Rodzaj read
 * before the change, taken from the technical "Rodzaj przed" column.
 */
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Spojnosc;

public sealed class KontrahenciBezTypuParams : ITaskParameters
{
    /// <summary>
    /// The attribute bounds and Waliduj both restrict the value to 0–2. These are the same codes as
    /// the Rodzaj constants below, and the value is written to kh_Rodzaj as is.
    /// </summary>
    [Param("Rodzaj dla kart bez dokumentów", Podpowiedz = "0 = dostawca i odbiorca, 1 = dostawca, 2 = odbiorca", Min = 0, Max = 2, Kolejnosc = 10)]
    public int TypDomyslny { get; set; } = 2;

    /// <summary>
    /// When this is off, TypZHistorii ignores the document counts and returns TypDomyslny for every
    /// row.
    /// </summary>
    [Param("Ustal typ z historii dokumentów", Podpowiedz = "sprzedaż → odbiorca, zakup → dostawca, jedno i drugie → oba", Kolejnosc = 20)]
    public bool ZHistorii { get; set; } = true;

    /// <summary>
    /// Values outside 0–2 are rejected here, so NoweWartosci can only ever write one of the three
    /// known kinds.
    /// </summary>
    public ValidationResult Waliduj() =>
        TypDomyslny is < 0 or > 2
            ? ValidationResult.Blad("Rodzaj kontrahenta musi być z zakresu 0–2.")
            : ValidationResult.Ok;
}

/// <summary>
/// Karty kontrahentów (bez jednorazowych) z rodzajem niewskazującym ani dostawcy,
/// ani odbiorcy (kh_Rodzaj = 3 lub pusty). Nowy rodzaj wynika z historii
/// dokumentów sprzedaży i zakupu albo z parametru domyślnego.
/// </summary>
[MigrationTask(Id = "spojnosc.kontrahenci-bez-typu", Nazwa = "Kontrahenci bez rodzaju", Kategoria = TaskCategory.Spojnosc,
    Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = false,
    Wplyw = WplywNaMigracje.Higiena)]
public sealed class KontrahenciBezTypuTask : ZadanieAktualizacjiSql<KontrahenciBezTypuParams>
{
    /// <summary>
    /// These codes match the hint on TypDomyslny: 0 means both, 1 supplier and 2 customer.
    /// TypZHistorii returns them, and NoweWartosci writes them to kh_Rodzaj.
    /// </summary>
    private const int RodzajOba = 0;
    private const int RodzajDostawca = 1;
    private const int RodzajOdbiorca = 2;

    protected override string Tabela => "kh__Kontrahent";
    protected override string KolumnaKlucza => "kh_Id";

    protected override string Akcja(KontrahenciBezTypuParams p) => "Ustaw typ";

    /// <summary>
    /// ISNULL(kh_Rodzaj, 3) = 3 treats NULL and 3 alike. The LEFT JOIN keeps cards that have no
    /// address row of type 1, leaving Nazwa empty. The counter query counts every non-one-time
    /// card, not only the matching ones.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, KontrahenciBezTypuParams p) =>
        new(
            """
            SELECT  k.kh_Id     AS KhId,
                    k.kh_Symbol AS Symbol,
                    a.adr_Nazwa AS Nazwa,
                    k.kh_Rodzaj AS [Rodzaj przed],
                    (SELECT COUNT(*) FROM dok__Dokument d
                      WHERE d.dok_PlatnikId = k.kh_Id AND d.dok_Typ IN (2, 4, 21)) AS [Dokumentów sprzedaży],
                    (SELECT COUNT(*) FROM dok__Dokument d
                      WHERE d.dok_PlatnikId = k.kh_Id AND d.dok_Typ IN (1, 3, 10)) AS [Dokumentów zakupu]
            FROM    kh__Kontrahent k
            LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
            WHERE   ISNULL(k.kh_Jednorazowy, 0) = 0
              AND   ISNULL(k.kh_Rodzaj, 3) = 3
            ORDER BY k.kh_Symbol;
            """,
            null,
            "KhId", ["Symbol", "Nazwa"])
        {
            SqlLicznika = "SELECT COUNT(*) FROM kh__Kontrahent WHERE ISNULL(kh_Jednorazowy, 0) = 0;",
            KolumnyTechniczne = ["Rodzaj przed"],
        };

    protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz, KontrahenciBezTypuParams p)
    {
        // With history enabled, -1 is returned only when both counts are zero. That is the one
        // case shown as a warning, because the default kind will be written instead. With history
        // disabled, every row is labelled by its default kind.
        int nowy = TypZHistorii(wiersz, p);
        return nowy switch
        {
            RodzajOdbiorca => OcenaWiersza.Czysty("odbiorca"),
            RodzajDostawca => OcenaWiersza.Czysty("dostawca"),
            RodzajOba => OcenaWiersza.Czysty("dostawca i odbiorca"),
            _ => OcenaWiersza.Ostrzezenie("brak historii → rodzaj domyślny"),
        };
    }

    protected override System.Collections.Generic.IDictionary<string, object?> NoweWartosci(Core.Findings.Finding f, KontrahenciBezTypuParams p)
    {
        int rodzaj = TypZHistorii(f.Kolumny, p);
        // Example: history is on, there are no documents and TypDomyslny is 2, so -1 becomes 2 and
        // kh_Rodzaj is set to 2.
        if (rodzaj < 0)
        {
            rodzaj = p.TypDomyslny;
        }
        return new Dictionary<string, object?> { ["kh_Rodzaj"] = rodzaj };
    }

    protected override System.Collections.Generic.IDictionary<string, object?> StareWartosci(Core.Findings.Finding f, KontrahenciBezTypuParams p)
    {
        // The TryGetValue result is ignored. If the column is missing, stary stays null and null
        // is reported as the old kh_Rodzaj.
        f.Kolumny.TryGetValue("Rodzaj przed", out var stary);
        return new Dictionary<string, object?> { ["kh_Rodzaj"] = stary };
    }

    /// <summary>
    /// Traces: 3 sales and 0 purchases give 2; 1 sale and 5 purchases give 0; 0 sales and 4
    /// purchases give 1; both counts zero give -1.
    /// </summary>
    private static int TypZHistorii(System.Collections.Generic.IDictionary<string, object?> kolumny, KontrahenciBezTypuParams p)
    {
        if (!p.ZHistorii)
        {
            return p.TypDomyslny;
        }
        int sp = Liczba(kolumny, "Dokumentów sprzedaży");
        int zak = Liczba(kolumny, "Dokumentów zakupu");
        if (sp > 0 && zak > 0)
        {
            return RodzajOba;
        }
        if (sp > 0)
        {
            return RodzajOdbiorca;
        }
        return zak > 0 ? RodzajDostawca : -1;
    }

    /// <summary>
    /// A missing or null column counts as 0. Convert.ToInt32 with the invariant culture accepts
    /// whatever numeric type the COUNT(*) value arrives as.
    /// </summary>
    private static int Liczba(System.Collections.Generic.IDictionary<string, object?> kolumny, string kolumna) =>
        kolumny.TryGetValue(kolumna, out var v) && v is not null
            ? Convert.ToInt32(v, CultureInfo.InvariantCulture)
            : 0;
}
