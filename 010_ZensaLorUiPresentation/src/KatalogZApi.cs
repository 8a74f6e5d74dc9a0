/*
 * Turns the service's product catalog into offer rows for the program list and, for one product,
 * into tier columns with feature tables for the purchase window. PobierzAsync reads the catalog,
 * then fetches each named product's tiers one request at a time, and from them derives a subtitle
 * and a price text. PobierzSzczegolyAsync reads the catalog again only to find the product's name
 * and description, then fetches tiers and features and hands them to ZlozPoziomy. Failed tier or
 * feature fetches become empty lists, except cancellation and the direct tier fetch in
 * PobierzSzczegolyAsync. The injected client is the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Katalog produktów z serwisu przez <see cref="IProductCatalogApi"/>.
    /// </summary>
    public sealed class KatalogZApi : IKatalogOfert
    {
        private readonly IProductCatalogApi _api;

        /// <param name="api">Klient katalogu.</param>
        public KatalogZApi(IProductCatalogApi api)
        {
            // A null client fails at construction, so every later call can use _api without a
            // check.
            _api = api ?? throw new ArgumentNullException(nameof(api));
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<PozycjaOferty>> PobierzAsync(CancellationToken anulowanie)
        {
            var produkty = await _api.GetCatalogAsync(anulowanie).ConfigureAwait(false);

            var oferta = new List<PozycjaOferty>(produkty.Count);
            foreach (var produkt in produkty)
            {
                // Tiers are fetched one product after another, so cancellation is checked before
                // each product's request rather than only once at the start.
                anulowanie.ThrowIfCancellationRequested();

                // Products that are null or have a blank name never reach the offer.
                if (produkt is null || string.IsNullOrWhiteSpace(produkt.Name))
                    continue;

                // Poziomy dają podtytuł i cenę pozycji.
                var poziomy = await PobierzPoziomyAsync(produkt.ProductId, anulowanie).ConfigureAwait(false);

                // When the tier fetch failed, poziomy is empty, so Podtytul falls back to the
                // version and Cena returns null; the product still appears.
                oferta.Add(new PozycjaOferty(
                    nazwaProgramu: produkt.Name,
                    podtytul: Podtytul(poziomy, produkt.CurrentVersion),
                    opis: produkt.Description ?? string.Empty,
                    cenaTekst: Cena(poziomy),
                    idProduktu: produkt.ProductId,
                    symbol: produkt.Symbol));
            }

            return oferta;
        }

        /// <summary>
        /// Szczegóły oferty dla okna zakupu – <b>poziomy z ich funkcjami</b> i cenami.
        /// </summary>
        public async Task<SzczegolyOferty> PobierzSzczegolyAsync(int idProduktu, CancellationToken anulowanie)
        {
            // Non-positive ids are rejected before any request is made.
            if (idProduktu <= 0)
                throw new ArgumentOutOfRangeException(nameof(idProduktu),
                    "Poziomy da się pokazać tylko dla znanego produktu.");

            var produkty = await _api.GetCatalogAsync(anulowanie).ConfigureAwait(false);
            // When no catalog entry matches, the name becomes an empty string and the description
            // null, but the tiers are still shown.
            var produkt = Znajdz(produkty, idProduktu);

            // Unlike the list path, tiers are fetched directly, so a failure here reaches the
            // caller. Features go through PobierzFunkcjeAsync and fall back to an empty list.
            var poziomy = await _api.GetProductTiersAsync(idProduktu, anulowanie).ConfigureAwait(false);
            var funkcje = await PobierzFunkcjeAsync(idProduktu, anulowanie).ConfigureAwait(false);

            return new SzczegolyOferty(idProduktu,
                produkt?.Name ?? string.Empty,
                produkt?.Description,
                ZlozPoziomy(poziomy, funkcje));
        }

        private async Task<List<TierInfo>> PobierzPoziomyAsync(int productId, CancellationToken anulowanie)
        {
            try
            {
                return await _api.GetProductTiersAsync(productId, anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it is not mistaken for a product without tiers. Any
                // other exception yields an empty list.
                throw;
            }
            catch (Exception)
            {
                // Bez poziomów produkt i tak trafia do oferty, tylko bez ceny.
                return new List<TierInfo>();
            }
        }

        private async Task<List<FeatureCatalogItem>> PobierzFunkcjeAsync(int productId, CancellationToken anulowanie)
        {
            try
            {
                return await _api.GetProductFeaturesAsync(productId, anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Rethrown for the same reason as in PobierzPoziomyAsync. Any other failure gives
                // an empty list, so every feature table is empty.
                throw;
            }
            catch (Exception)
            {
                // Bez katalogu funkcji poziomy pokazują się bez listy funkcji.
                return new List<FeatureCatalogItem>();
            }
        }

        /// <summary>
        /// Returns the first non-null entry with a matching id, or null when there is none.
        /// </summary>
        private static ProductCatalogItem? Znajdz(List<ProductCatalogItem> produkty, int idProduktu)
        {
            foreach (var produkt in produkty)
            {
                if (produkt is not null && produkt.ProductId == idProduktu)
                    return produkt;
            }
            return null;
        }

        private static IReadOnlyList<PoziomOferty> ZlozPoziomy(List<TierInfo> poziomy, List<FeatureCatalogItem> definicje)
        {
            // Kody funkcji obecne w którymkolwiek poziomie – tabela pokazuje tylko takie funkcje.
            var uwzglednione = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Codes are trimmed and compared case-insensitively, so " PDF " in one tier and "pdf"
            // in another count as one code.
            foreach (var poziom in poziomy)
            {
                if (poziom?.IncludedFeatures is null) continue;
                foreach (var kod in poziom.IncludedFeatures)
                {
                    if (!string.IsNullOrWhiteSpace(kod))
                        uwzglednione.Add(kod.Trim());
                }
            }

            var tabela = new List<FeatureCatalogItem>();
            // Rows keep the order of the feature definitions. A definition is dropped when its
            // code or name is blank or when no tier includes its code, so every column shows the
            // same rows.
            foreach (var pozycja in definicje)
            {
                if (pozycja is not null
                    && !string.IsNullOrWhiteSpace(pozycja.FeatureCode)
                    && !string.IsNullOrWhiteSpace(pozycja.FeatureName)
                    && uwzglednione.Contains(pozycja.FeatureCode.Trim()))
                {
                    tabela.Add(pozycja);
                }
            }

            // Tiers that are null or have a blank name are dropped before sorting.
            var posortowane = new List<TierInfo>(poziomy.Count);
            foreach (var poziom in poziomy)
            {
                if (poziom is not null && !string.IsNullOrWhiteSpace(poziom.TierName))
                    posortowane.Add(poziom);
            }
            // Ascending DisplayOrder. List.Sort is not stable, so tiers with equal DisplayOrder
            // may come out in any order.
            posortowane.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));

            var wynik = new List<PoziomOferty>(posortowane.Count);
            foreach (var poziom in posortowane)
            {
                // Set of this tier's own codes. Example: with table rows A and B and a tier
                // listing "a", row A is marked true and row B false.
                var wchodzace = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (poziom.IncludedFeatures is not null)
                {
                    foreach (var kod in poziom.IncludedFeatures)
                    {
                        if (!string.IsNullOrWhiteSpace(kod))
                            wchodzace.Add(kod.Trim());
                    }
                }

                var funkcje = new List<FunkcjaPoziomu>(tabela.Count);
                foreach (var pozycja in tabela)
                {
                    // FeatureCode is non-blank here because the table filter above requires it, so
                    // Trim can be called on it.
                    funkcje.Add(new FunkcjaPoziomu(
                        pozycja.FeatureName,
                        pozycja.Description,
                        wchodzace.Contains(pozycja.FeatureCode.Trim())));
                }

                // One price per column; its PriceType goes with it, so the label and the type
                // always come from the same price entry.
                var cena = CenaDoPokazania(poziom);
                wynik.Add(new PoziomOferty(
                    poziom.Id,
                    poziom.TierName,
                    poziom.Description,
                    ZensaLor.Ui.Presentation.Mapowanie.OpisPlatnosci.ZDopiskiemNetto(cena?.DisplayPrice),
                    cena?.PriceType,
                    poziom.IsDefault,
                    poziom.MaxDevices,
                    poziom.MaxNips,
                    funkcje,
                    kodPoziomu: poziom.TierCode,
                    kolejnosc: poziom.DisplayOrder,
                    okresy: Okresy(poziom)));
            }

            return wynik;
        }

        // Cena pokazywana w kolumnie poziomu: najpierw roczna, potem miesięczna,
        // potem jednorazowa; w ostateczności pierwsza cena, jaka jest.
        private static PriceInfo? CenaDoPokazania(TierInfo poziom)
        {
            if (poziom.Prices is null)
                return null;

            // The outer loop is over types, so every price is checked for "yearly" before any is
            // checked for "annual". Example: prices [monthly 10, yearly 100] return the yearly one
            // even though it is listed second.
            string[] preferowane = { "yearly", "annual", "monthly", "perpetual", "lifetime", "one_time" };
            foreach (var typ in preferowane)
            {
                foreach (var cena in poziom.Prices)
                {
                    if (cena is not null && !string.IsNullOrWhiteSpace(cena.DisplayPrice)
                        && string.Equals(cena.PriceType, typ, StringComparison.OrdinalIgnoreCase))
                    {
                        return cena;
                    }
                }
            }

            // Fallback when no preferred type matches: the first price with display text, whatever
            // its type. The result is null only when no price has display text.
            foreach (var cena in poziom.Prices)
            {
                if (cena is not null && !string.IsNullOrWhiteSpace(cena.DisplayPrice))
                    return cena;
            }

            return null;
        }

        // Po jednej cenie na każdy okres rozliczenia poziomu.
        private static List<OkresCeny> Okresy(TierInfo poziom)
        {
            // Keeps the first price of each billing period in the tier's own order. A later price
            // that OpisPlatnosci.TenSamOkres matches to a kept period is skipped, and prices
            // without display text or type are ignored.
            var wynik = new List<OkresCeny>();
            if (poziom.Prices is null) return wynik;

            foreach (var cena in poziom.Prices)
            {
                if (cena is null || string.IsNullOrWhiteSpace(cena.DisplayPrice) || string.IsNullOrWhiteSpace(cena.PriceType))
                    continue;

                var juz = false;
                foreach (var okres in wynik)
                {
                    if (ZensaLor.Ui.Presentation.Mapowanie.OpisPlatnosci.TenSamOkres(okres.RodzajCeny, cena.PriceType))
                    {
                        juz = true;
                        break;
                    }
                }
                if (!juz)
                    wynik.Add(new OkresCeny(cena.PriceType, ZensaLor.Ui.Presentation.Mapowanie.OpisPlatnosci.ZDopiskiemNetto(cena.DisplayPrice)));
            }

            return wynik;
        }

        // Nazwy poziomów, gdy jest ich kilka; inaczej wersja produktu.
        private static string? Podtytul(List<TierInfo> poziomy, string? wersja)
        {
            // Example: tiers named Basic and Pro give "poziomy: Basic, Pro". If only one of
            // several tiers has a name, the version is used instead.
            if (poziomy.Count > 1)
            {
                var nazwy = new List<string>(poziomy.Count);
                foreach (var poziom in poziomy)
                {
                    if (!string.IsNullOrWhiteSpace(poziom.TierName))
                        nazwy.Add(poziom.TierName);
                }
                if (nazwy.Count > 1)
                    return "poziomy: " + string.Join(", ", nazwy);
            }

            // Example: version "2.1" gives "wersja 2.1". A blank version gives null.
            return string.IsNullOrWhiteSpace(wersja) ? null : "wersja " + wersja;
        }

        // Cena poziomu domyślnego (lub pierwszego w kolejności), z „od”, gdy poziomów jest kilka.
        private static string? Cena(List<TierInfo> poziomy)
        {
            if (poziomy.Count == 0)
                return null;

            // Starts from the first tier. The first tier marked IsDefault wins and stops the scan;
            // until then the lowest DisplayOrder seen so far is kept. Example: orders 3, 1, 2 with
            // 2 as default pick the tier with order 2.
            var wybrany = poziomy[0];
            foreach (var poziom in poziomy)
            {
                if (poziom.IsDefault) { wybrany = poziom; break; }
                if (poziom.DisplayOrder < wybrany.DisplayOrder) wybrany = poziom;
            }

            if (wybrany.Prices is null)
                return null;

            // Takes the chosen tier's first price with display text, in list order, without the
            // type preference used in CenaDoPokazania.
            foreach (var cena in wybrany.Prices)
            {
                // "od " is added whenever the product has more than one tier, counting unnamed
                // tiers as well.
                if (cena is not null && !string.IsNullOrWhiteSpace(cena.DisplayPrice))
                    return poziomy.Count > 1 ? "od " + ZensaLor.Ui.Presentation.Mapowanie.OpisPlatnosci.ZDopiskiemNetto(cena.DisplayPrice) : ZensaLor.Ui.Presentation.Mapowanie.OpisPlatnosci.ZDopiskiemNetto(cena.DisplayPrice);
            }

            return null;
        }
    }
}
