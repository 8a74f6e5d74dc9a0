/*
 * Works out whether a purchase has shown up on an account by comparing the account's license keys
 * from before the purchase with its keys now. Both methods build a trimmed, case-insensitive set
 * of the earlier keys and scan the current keys in their enumeration order for the first one
 * missing from that set. SprobujRozstrzygnac turns a match into a success result with the purchase
 * sentence. ZnajdzNowyKlucz returns the matching key itself. Neither keeps any state between
 * calls.
 */
using System;
using System.Collections.Generic;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Ktory klucz na koncie jest swiezo kupiony.
    ///
    /// Rozstrzyga sie po stanie konta: kupiony plan to klucz, ktorego nie bylo
    /// w stanie sprzed zakupu.
    /// </summary>
    public static class PotwierdzenieZakupu
    {
        /// <summary>
        /// Returns null when there is no current state or no new key, so a caller can poll again
        /// later.
        /// </summary>
        public static WynikPlatnosci SprobujRozstrzygnac(
            IReadOnlyCollection<string> kluczePrzed, IReadOnlyCollection<string> kluczeTeraz,
            string nazwaProgramu, string nazwaPoziomu)
        {
            if (kluczeTeraz == null)
            {
                return null;
            }
            // A null earlier list counts as empty, and blank entries are skipped. Keys are
            // compared after Trim and ignoring case, so " abc " now matches "ABC" from before and
            // is not treated as new.
            var przed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (kluczePrzed != null)
            {
                foreach (var klucz in kluczePrzed)
                {
                    if (!string.IsNullOrWhiteSpace(klucz))
                    {
                        przed.Add(klucz.Trim());
                    }
                }
            }
            // Only the first new key matters here. Duplicates or a second new key do not change
            // the result.
            foreach (var klucz in kluczeTeraz)
            {
                if (!string.IsNullOrWhiteSpace(klucz) && !przed.Contains(klucz.Trim()))
                {
                    return WynikPlatnosci.Powodzenie(Mapowanie.ZdaniaZakupu.Kupiono(nazwaProgramu, nazwaPoziomu));
                }
            }
            return null;
        }

        /// <summary>
        /// Klucz nowo kupionego planu: pierwszy, ktorego nie bylo w stanie sprzed zakupu.
        /// </summary>
        public static string ZnajdzNowyKlucz(
            IReadOnlyCollection<string> kluczePrzed, IReadOnlyCollection<string> kluczeTeraz)
        {
            if (kluczeTeraz == null)
            {
                return null;
            }
            var przed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (kluczePrzed != null)
            {
                foreach (var klucz in kluczePrzed)
                {
                    if (!string.IsNullOrWhiteSpace(klucz))
                    {
                        przed.Add(klucz.Trim());
                    }
                }
            }
            // Example: before {"ABC"}, now {" abc ", " XYZ "}: " abc " is found in the set, and "
            // XYZ " is not, so "XYZ" is returned trimmed.
            foreach (var klucz in kluczeTeraz)
            {
                if (!string.IsNullOrWhiteSpace(klucz) && !przed.Contains(klucz.Trim()))
                {
                    return klucz.Trim();
                }
            }
            return null;
        }
    }
}
