/*
 * Finds unblocked goods that lack a sales VAT rate, a purchase VAT rate or a CN code, and fills
 * them in through the injected ITowarySfera service instead of direct SQL. Ocen decides which rows
 * can be approved, based on the sales VAT, the CN code and which parameters are set. For each
 * approved finding, ExecuteAsync works out which of the three values to send, with null meaning
 * leave unchanged, and throws when there is nothing left to set. Otherwise it calls
 * UstawVatICnAsync and appends Sfera's returned comment to ctx.Undo when one is present. VAT ids
 * arrive as strings and are parsed to int only at execution time.
 */
using System.Globalization;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Sfera.Repositories;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Towary;

public sealed class UzupelnijVatCnParams : ITaskParameters
{
    /// <summary>
    /// The value is a dictionary id kept as a string. DoUstawienia parses it as an invariant
    /// integer and throws if it is not one.
    /// </summary>
    [Param("Stawka VAT sprzedaży", Podpowiedz = "wstawiana tam, gdzie stawki brakuje", Slownik = "StawkiVat", Kolejnosc = 10)]
    public string? VatSprzedazyId { get; set; }

    [Param("Stawka VAT zakupu", Slownik = "StawkiVat", Kolejnosc = 20)]
    public string? VatZakupuId { get; set; }

    [Param("Kod CN do wstawienia", Podpowiedz = "puste = nie ruszaj kodu CN", Kolejnosc = 30)]
    public string? KodCn { get; set; }

    /// <summary>
    /// When this is off, every parameter that is set is sent for every approved row, overwriting
    /// existing values.
    /// </summary>
    [Param("Uzupełnij tylko puste pola", Podpowiedz = "wyłączone: nadpisuje istniejące wartości", Kolejnosc = 40)]
    public bool TylkoPuste { get; set; } = true;

    /// <summary>
    /// Validation fails only when all three values are blank. Any single one is enough.
    /// </summary>
    public ValidationResult Waliduj() =>
        string.IsNullOrWhiteSpace(VatSprzedazyId) && string.IsNullOrWhiteSpace(VatZakupuId) && string.IsNullOrWhiteSpace(KodCn)
            ? ValidationResult.Blad("Wskaż stawkę VAT albo kod CN do uzupełnienia.")
            : ValidationResult.Ok;
}

/// <summary>Towary bez stawki VAT sprzedaży/zakupu lub bez kodu CN, uzupełniane przez usługę Sfera („ustaw VAT i CN").</summary>
[MigrationTask(Id = "towary.uzupelnij-vat-cn", Nazwa = "Stawki VAT i kody CN", Kategoria = TaskCategory.Towary,
    Resources = TaskResources.Sql | TaskResources.Sfera, Ryzyko = TaskRisk.Srednie, Odwracalne = false, Podstawowe = false,
    Wplyw = WplywNaMigracje.Higiena)]
public sealed class UzupelnijVatCnTask(ITowarySfera sfera) : ZadanieSqloweBase<UzupelnijVatCnParams>
{
    private readonly ITowarySfera _sfera = sfera ?? throw new ArgumentNullException(nameof(sfera));

    protected override string Akcja(UzupelnijVatCnParams p) => "Uzupełnij VAT/CN";

    /// <summary>
    /// A NULL tw_Zablokowany counts as not blocked. An empty CN counts as missing, but a VAT rate
    /// counts as missing only when it is NULL. The counter query counts all goods, blocked ones
    /// included.
    /// </summary>
    protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, UzupelnijVatCnParams p) =>
        new(
            """
            SELECT  t.tw_Id         AS TwId,
                    t.tw_Symbol     AS Symbol,
                    t.tw_Nazwa      AS Nazwa,
                    t.tw_Rodzaj     AS Rodzaj,
                    t.tw_IdVatSp    AS [VAT sprzedaży],
                    t.tw_IdVatZak   AS [VAT zakupu],
                    t.tw_KodTowaru  AS [Kod CN],
                    t.tw_PKWiU      AS PKWiU
            FROM    tw__Towar t
            WHERE   ISNULL(t.tw_Zablokowany, 0) = 0
              AND ( t.tw_IdVatSp IS NULL
                 OR t.tw_IdVatZak IS NULL
                 OR ISNULL(t.tw_KodTowaru, '') = '' )
            ORDER BY t.tw_Symbol;
            """,
            null,
            "TwId", ["Symbol", "Nazwa"])
        {
            SqlLicznika = "SELECT COUNT(*) FROM tw__Towar;",
        };

    protected override OcenaWiersza Ocen(System.Collections.Generic.IDictionary<string, object?> wiersz, UzupelnijVatCnParams p)
    {
        bool brakVat = Puste(wiersz, "VAT sprzedaży");
        bool brakCn = Puste(wiersz, "Kod CN");
        // Example: sales VAT is NULL, KodCn is given but VatSprzedazyId is empty, so the row is
        // excluded even though its CN could be filled.
        if (brakVat && string.IsNullOrWhiteSpace(p.VatSprzedazyId))
        {
            return OcenaWiersza.Wykluczony("brak VAT — nie wskazano stawki");
        }
        // A missing CN without a KodCn excludes the row only when sales VAT is present. Otherwise
        // the rule above has already decided the row.
        if (brakCn && string.IsNullOrWhiteSpace(p.KodCn) && !brakVat)
        {
            return OcenaWiersza.Wykluczony("brak CN — nie wskazano kodu");
        }
        return brakVat ? OcenaWiersza.Czysty("brak VAT") : OcenaWiersza.Czysty("brak CN");
    }

    protected override Task<ExecutionResult> ExecuteAsync(
        ITaskContext ctx,
        UzupelnijVatCnParams p,
        IReadOnlyList<Finding> zatwierdzone,
        CancellationToken ct)
    {
        return WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
        {
            int? vatSprzedazy = DoUstawienia(p.VatSprzedazyId, f, "VAT sprzedaży", p.TylkoPuste);
            int? vatZakupu = DoUstawienia(p.VatZakupuId, f, "VAT zakupu", p.TylkoPuste);
            // The CN code is null, meaning untouched, when no code was given, or when only empty
            // fields are filled and the row already has one.
            string? kodCn = string.IsNullOrWhiteSpace(p.KodCn)
                ? null
                : (p.TylkoPuste && !string.IsNullOrWhiteSpace(f.Wartosc<string>("Kod CN")) ? null : p.KodCn);
            if (!vatSprzedazy.HasValue && !vatZakupu.HasValue && kodCn is null)
            {
                // Example: only VatZakupuId is given with TylkoPuste on, and the row already has a
                // purchase rate, so all three values are null and this finding fails without
                // calling Sfera.
                throw new InvalidOperationException("Rekord nie ma czego uzupełnić — wszystkie wskazane pola są już wypełnione.");
            }
            string komentarz = await _sfera.UstawVatICnAsync(ctx.Sfera, f.KluczInt, vatSprzedazy, vatZakupu, kodCn, token).ConfigureAwait(false);
            // The note is written only when an Undo log exists. It records the goods id, the
            // finding's label and the comment Sfera returned.
            ctx.Undo?.DopiszKomentarz($"Sfera: tw_Id={f.KluczInt} {f.Etykieta} · {komentarz}");
            return "VAT/CN uzupełnione";
        }, ct);
    }

    /// <summary>
    /// The checks run in order: a blank parameter gives null; a filled field with tylkoPuste on
    /// gives null; otherwise the id is parsed. For example, "23" becomes 23, while "abc" throws.
    /// </summary>
    private static int? DoUstawienia(string? wartoscParametru, Finding f, string kolumna, bool tylkoPuste)
    {
        if (string.IsNullOrWhiteSpace(wartoscParametru))
        {
            return null;
        }
        if (tylkoPuste && !string.IsNullOrWhiteSpace(f.Wartosc<string>(kolumna)))
        {
            return null;
        }
        return int.TryParse(wartoscParametru, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)
            ? id
            : throw new InvalidOperationException($"Wartość słownika stawek VAT „{wartoscParametru}” nie jest identyfikatorem.");
    }

    /// <summary>
    /// A column counts as empty when it is missing, null, or converts to a blank string. A numeric
    /// id such as 0 is not empty.
    /// </summary>
    private static bool Puste(System.Collections.Generic.IDictionary<string, object?> wiersz, string kolumna) =>
        !wiersz.TryGetValue(kolumna, out var v) || v is null
        || string.IsNullOrWhiteSpace(Convert.ToString(v, CultureInfo.InvariantCulture));
}
