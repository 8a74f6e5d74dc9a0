/*
 * Builds the offer screens from the product catalog API. PobierzAsync lists every named product
 * with a subtitle and one indicative price, fetching each product's tiers one request at a time.
 * PobierzSzczegolyAsync rebuilds one product's card from the catalog, its tiers and its feature
 * definitions. ZlozPoziomy turns tiers into rows sorted by DisplayOrder, each carrying the same
 * feature list marked as included or not. CenaDoPokazania and InneOkresy pick the shown price and
 * summarise the other billing periods. In the list a failed tier request becomes an empty list; in
 * the details only a failed feature request does; cancellation is rethrown in both.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Katalog ofert z backendu, z poziomami i orientacyjnymi cenami.
///
/// <para>Wykaz pokazuje jedną orientacyjną cenę na produkt; szczegóły oferty
/// składają poziomy z cenami i funkcjami, które dany poziom obejmuje.</para>
/// </summary>
public sealed class KatalogZApi : IKatalogOfert
{
    private readonly IProductCatalogApi _api;

    public KatalogZApi(IProductCatalogApi api)
    {
        // Every request goes through this client, so a null one is refused at construction rather
        // than at the first call.
        _api = api ?? throw new ArgumentNullException(nameof(api));
    }

    public async Task<IReadOnlyList<PozycjaOferty>> PobierzAsync(CancellationToken anulowanie)
    {
        // The catalog call itself is not guarded: if it fails, the whole list fails, unlike the
        // per-product tier lookups below.
        var produkty = await _api.GetCatalogAsync(anulowanie).ConfigureAwait(false);
        var oferta = new List<PozycjaOferty>(produkty.Count);
        foreach (ProductCatalogItem produkt in produkty)
        {
            // Checked once per product because the loop awaits one tier request per product; a
            // cancel between them stops before the next request.
            anulowanie.ThrowIfCancellationRequested();
            // Null or nameless entries are dropped before any tier request, so the result can be
            // shorter than the catalog.
            if (produkt is null || string.IsNullOrWhiteSpace(produkt.Name))
            {
                continue;
            }

            // Tiers are fetched first because both the subtitle and the price come from them; with
            // an empty list the subtitle falls back to the version and the price is null.
            List<TierInfo> poziomy = await PobierzPoziomyAsync(produkt.ProductId, anulowanie).ConfigureAwait(false);
            oferta.Add(new PozycjaOferty(
                produkt.Name,
                Podtytul(poziomy, produkt.CurrentVersion),
                produkt.Description ?? string.Empty,
                Cena(poziomy),
                null,
                produkt.ProductId,
                produkt.Symbol));
        }

        return oferta;
    }

    public async Task<SzczegolyOferty> PobierzSzczegolyAsync(int idProduktu, CancellationToken anulowanie)
    {
        // Zero or negative ids are rejected before any request is made.
        if (idProduktu <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(idProduktu), "Poziomy da się pokazać tylko dla znanego produktu.");
        }

        // The whole catalog is reloaded only to read this product's name and description; if the
        // id is absent, the card is still built, with an empty name and a null description.
        var produkty = await _api.GetCatalogAsync(anulowanie).ConfigureAwait(false);
        ProductCatalogItem? produkt = Znajdz(produkty, idProduktu);
        // Unlike in the list, tier errors are not caught here, so a failed tier request fails the
        // whole details call.
        List<TierInfo> poziomy = await _api.GetProductTiersAsync(idProduktu, anulowanie).ConfigureAwait(false);
        // Definicje funkcji pobierane osobno od listy poziomów; ich brak nie
        // przerywa składania szczegółów.
        var definicjeFunkcji = await PobierzFunkcjeAsync(idProduktu, anulowanie).ConfigureAwait(false);
        return new SzczegolyOferty(idProduktu, produkt?.Name ?? string.Empty, produkt?.Description,
            ZlozPoziomy(poziomy, definicjeFunkcji));
    }

    private async Task<List<TierInfo>> PobierzPoziomyAsync(int productId, CancellationToken anulowanie)
    {
        // Poziomy to dodatek do właściwej listy — błąd jednego produktu nie może
        // usunąć całego katalogu.
        try
        {
            return await _api.GetProductTiersAsync(productId, anulowanie).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // An empty list makes Podtytul fall back to the version and makes Cena return null for
            // this product, while the row itself stays in the list.
            return new List<TierInfo>();
        }
    }

    private async Task<List<FeatureCatalogItem>> PobierzFunkcjeAsync(int productId, CancellationToken anulowanie)
    {
        // Bez definicji funkcji karta pokazuje same poziomy.
        try
        {
            return await _api.GetProductFeaturesAsync(productId, anulowanie).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // An empty list leaves funkcjeProduktu empty in ZlozPoziomy, so every tier row gets an
            // empty feature list.
            return new List<FeatureCatalogItem>();
        }
    }

    private static ProductCatalogItem? Znajdz(List<ProductCatalogItem> produkty, int idProduktu)
    {
        // Returns the first match, so a duplicated id in the catalog resolves to its earliest
        // entry.
        foreach (var p in produkty) { if (p is not null && p.ProductId == idProduktu) { return p; } }
        return null;
    }

    private static IReadOnlyList<PoziomOferty> ZlozPoziomy(List<TierInfo> poziomy, List<FeatureCatalogItem> definicje)
    {
        // Kody funkcji obejmowanych przez którykolwiek poziom.
        var osobliwe = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Codes are trimmed and compared ignoring case, so " PDF" in a tier and "pdf" in a
        // definition count as the same feature.
        foreach (var poziom in poziomy)
        {
            if (poziom?.IncludedFeatures is not null)
            {
                foreach (string kod in poziom.IncludedFeatures)
                {
                    if (!string.IsNullOrWhiteSpace(kod)) { osobliwe.Add(kod.Trim()); }
                }
            }
        }

        var funkcjeProduktu = new List<FeatureCatalogItem>();
        // Definitions keep the server's order and become the shared row set for every tier card.
        foreach (var definicja in definicje)
        {
            if (definicja is null || string.IsNullOrWhiteSpace(definicja.FeatureCode) || string.IsNullOrWhiteSpace(definicja.FeatureName))
            {
                continue;
            }
            if (!osobliwe.Contains(definicja.FeatureCode.Trim()))
            {
                // Funkcja, której nie obejmuje żaden poziom, nie trafia na kartę.
                continue;
            }

            funkcjeProduktu.Add(definicja);
        }

        var poziomyLista = new List<TierInfo>(poziomy.Count);
        foreach (var poziom in poziomy)
        {
            // Unnamed tiers are dropped only after the union was built, so a feature included only
            // by an unnamed tier still appears, marked not included, on every remaining tier.
            if (poziom is null || string.IsNullOrWhiteSpace(poziom.TierName))
            {
                continue;
            }
            poziomyLista.Add(poziom);
        }

        // Kolejność z serwera nie jest gwarantowana — sortujemy rosnąco po DisplayOrder.
        poziomyLista.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));

        // List.Sort above is not stable, so tiers that share a DisplayOrder may come out in either
        // order.
        var poziomyEkranu = new List<PoziomOferty>(poziomyLista.Count);
        foreach (var poziom in poziomyLista)
        {
            // Funkcje obejmowane przez ten konkretny poziom.
            var osobliwosciTegoPoziomu = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (poziom.IncludedFeatures is not null)
            {
                foreach (string kod in poziom.IncludedFeatures)
                {
                    if (!string.IsNullOrWhiteSpace(kod))
                    {
                        osobliwosciTegoPoziomu.Add(kod.Trim());
                    }
                }
            }

            // Every tier gets one row per product feature, in the same order, with a flag saying
            // whether this tier includes it, so the tier cards line up row by row.
            var funkcjeEkranu = new List<FunkcjaPoziomu>(funkcjeProduktu.Count);
            foreach (var definicja in funkcjeProduktu)
            {
                funkcjeEkranu.Add(new FunkcjaPoziomu(
                    definicja.FeatureName,
                    definicja.Description,
                    osobliwosciTegoPoziomu.Contains(definicja.FeatureCode.Trim())));
            }

            // The same PriceInfo decides which billing types InneOkresy treats as extra, so both
            // values must come from this one choice.
            PriceInfo? pokazywana = CenaDoPokazania(poziom);
            poziomyEkranu.Add(new PoziomOferty(
                poziom.Id,
                poziom.TierName,
                poziom.Description,
                pokazywana?.DisplayPrice,
                pokazywana?.PriceType,
                poziom.IsDefault,
                poziom.MaxDevices,
                poziom.MaxNips,
                funkcjeEkranu,
                InneOkresy(poziom, pokazywana),
                poziom.TierCode,
                poziom.DisplayOrder));
        }

        return poziomyEkranu;
    }

    private static PriceInfo? CenaDoPokazania(TierInfo poziom)
    {
        if (poziom.Prices is null)
        {
            return null;
        }

        // Preference is the outer loop, so a yearly price anywhere in the list beats an earlier
        // monthly one: prices [monthly, yearly] return yearly.
        foreach (string preferencja in new[] { "yearly", "annual", "monthly", "perpetual", "lifetime", "one_time" })
        {
            foreach (var cena in poziom.Prices)
            {
                if (cena is not null && !string.IsNullOrWhiteSpace(cena.DisplayPrice)
                    && string.Equals(cena.PriceType, preferencja, StringComparison.OrdinalIgnoreCase))
                {
                    return cena;
                }
            }
        }

        // Żadne z preferowanych rozliczeń — pokaż pierwszą cenę, jaka jest.
        foreach (var cena in poziom.Prices)
        {
            if (cena is not null && !string.IsNullOrWhiteSpace(cena.DisplayPrice))
            {
                return cena;
            }
        }

        return null;
    }

    /// <summary>Rozliczenia poza tym, które karta pokazuje, jako jedno zdanie
    /// z prośbą o kontakt.</summary>
    private static string? InneOkresy(TierInfo poziom, PriceInfo? pokazywana)
    {
        // Without a shown price there is nothing to compare against, so no extra-period sentence
        // is built.
        if (poziom.Prices is null || pokazywana is null)
        {
            return null;
        }

        var okresy = new List<string>();
        foreach (var cena in poziom.Prices)
        {
            // Prices of the shown type, compared ignoring case, are skipped, so a second yearly
            // entry never reappears as an extra period.
            if (cena is null || string.IsNullOrWhiteSpace(cena.DisplayPrice)
                || string.Equals(cena.PriceType, pokazywana.PriceType, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            string nazwa = OpisPlatnosci.NazwaOkresu(cena.PriceType);
            // Empty names are skipped and a name already listed is not added again; two names are
            // joined as "A i B" inside the contact sentence.
            if (!string.IsNullOrEmpty(nazwa) && !okresy.Contains(nazwa))
            {
                okresy.Add(nazwa);
            }
        }

        return okresy.Count == 0
            ? null
            : "Dostępne też rozliczenie " + string.Join(" i ", okresy) + " — napisz do nas.";
    }

    private static string? Podtytul(List<TierInfo> poziomy, string? wersja)
    {
        // Poziomy zamiast wersji, gdy jest z czego wybierać.
        if (poziomy.Count > 1)
        {
            // More than one tier is not enough: at least two must have names, otherwise the
            // subtitle falls back to the version; for example, tiers named "Basic" and "" give the
            // version text.
            var opcje = new List<string>(poziomy.Count);
            foreach (var poziom in poziomy)
            {
                if (!string.IsNullOrWhiteSpace(poziom.TierName))
                {
                    opcje.Add(poziom.TierName);
                }
            }

            if (opcje.Count > 1)
            {
                return "poziomy: " + string.Join(", ", opcje);
            }
        }

        if (!string.IsNullOrWhiteSpace(wersja))
        {
            return "wersja " + wersja;
        }

        return null;
    }

    private static string? Cena(List<TierInfo> poziomy)
    {
        if (poziomy.Count == 0)
        {
            return null;
        }

        // Najpierw poziom domyślny, a przed jego znalezieniem — najniższy DisplayOrder.
        var poziom = poziomy[0];
        // A default tier wins whenever it appears, even after a lower DisplayOrder was picked:
        // orders 2, 1, then a default with order 3 pick the default; without a default, order 1
        // wins.
        foreach (var kandydat in poziomy)
        {
            if (kandydat.IsDefault)
            {
                poziom = kandydat;
                break;
            }

            if (kandydat.DisplayOrder < poziom.DisplayOrder)
            {
                poziom = kandydat;
            }
        }

        if (poziom.Prices is null)
        {
            return null;
        }

        // Pierwsza pokazywalna cena wybranego poziomu.
        foreach (var cena in poziom.Prices)
        {
            // Price types are ignored here: the first non-blank DisplayPrice in server order is
            // used, prefixed with "od" when the product has several tiers, and it can differ from
            // the price CenaDoPokazania puts on the card.
            if (!string.IsNullOrWhiteSpace(cena.DisplayPrice))
            {
                // "od" tylko wtedy, gdy jest więcej niż jeden poziom.
                return poziomy.Count > 1 ? "od " + cena.DisplayPrice : cena.DisplayPrice;
            }
        }

        return null;
    }
}
