/*
 * Immutable summary of one company licence: seat counts, state, expiry, key, product symbol and
 * pending releases, with text normalised in the constructor. Z builds it from an account licence,
 * and Czekajace finds the pending release for a given computer and account.
 */
using System;
using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation.Modele
{
    public sealed class LicencjaFirmy
    {
        public LicencjaFirmy(int id, string nazwa, string? poziom, int stanowiska, int zajete,
            bool czynna, DateTime? waznaDo = null, string? klucz = null, string? symbol = null,
            IReadOnlyList<CzekajaceZwolnienie>? czekajaceZwolnienia = null)
        {
            // A missing list becomes an empty array, so Czekajace can iterate without a null
            // check.
            CzekajaceZwolnienia = czekajaceZwolnienia ?? Array.Empty<CzekajaceZwolnienie>();
            Id = id;
            // A blank name falls back to the id, e.g. id 7 gives "Licencja 7"; otherwise
            // surrounding whitespace is removed.
            Nazwa = string.IsNullOrWhiteSpace(nazwa) ? "Licencja " + id : nazwa.Trim();
            // A blank level becomes null, which NazwaZPoziomem uses to leave out the separator and
            // level.
            Poziom = string.IsNullOrWhiteSpace(poziom) ? null : poziom.Trim();
            Stanowiska = stanowiska;
            Zajete = zajete;
            Czynna = czynna;
            WaznaDo = waznaDo;
            Klucz = klucz ?? string.Empty;
            Symbol = symbol ?? string.Empty;
        }

        public int Id { get; }

        public string Nazwa { get; }

        public string? Poziom { get; }

        public string NazwaZPoziomem => Poziom == null ? Nazwa : Nazwa + " · " + Poziom;

        public int Stanowiska { get; }

        public int Zajete { get; }

        public bool Czynna { get; }

        public DateTime? WaznaDo { get; }

        public string Klucz { get; }

        public string Symbol { get; }

        public IReadOnlyList<CzekajaceZwolnienie> CzekajaceZwolnienia { get; }

        /// <summary>
        /// Returns the first pending release whose account id equals idKonta (null matches only
        /// null) and whose trimmed computer name equals the trimmed komputer, ignoring case;
        /// returns null if none matches.
        /// </summary>
        public CzekajaceZwolnienie? Czekajace(string komputer, int? idKonta)
        {
            foreach (var czekajace in CzekajaceZwolnienia)
            {
                if (czekajace.IdKonta == idKonta
                    && string.Equals(czekajace.Komputer.Trim(), komputer?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return czekajace;
                }
            }

            return null;
        }

        /// <summary>
        /// A null input or a licence id of zero or less yields null instead of an instance.
        /// </summary>
        public static LicencjaFirmy? Z(LicencjaKonta? licencja)
        {
            return licencja != null && licencja.IdLicencji > 0
                ? new LicencjaFirmy(licencja.IdLicencji, licencja.NazwaProduktu, licencja.Poziom,
                    licencja.StanowiskaMax, licencja.StanowiskaZajete, licencja.Czynna, licencja.WaznaDo,
                    licencja.Klucz, licencja.SymbolProduktu, licencja.CzekajaceZwolnienia)
                : null;
        }
    }
}
