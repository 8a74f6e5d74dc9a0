/*
 * Edits one goods record through Sfera, and all three public methods share one shape. The
 * application and ERP line are resolved from the session first. Inside sesja.NaWatkuStaAsync the
 * record is loaded, its current values read, only the requested changes applied, and it is saved
 * once. The values read before the change are returned. Each Sfera call goes through KrokSfery
 * with a step label. Exceptions accepted by BledySfery.ZeSfery become KartotekaZajetaException
 * when SferaDostep.Zajety matches, or are wrapped by BledySfery.Opakuj; others propagate
 * unchanged.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Sfera.Repositories
{
    /// <summary>Kartoteka towaru w Sferze: flaga, aktywność, jednostki miary, VAT i kod CN.</summary>
    public sealed class TowarySfera : ITowarySfera
    {
        /// <summary>
        /// Flaga i aktywność są niezależne: można zdjąć aktywność bez flagi,
        /// można też postawić samą flagę albo obie naraz.
        /// </summary>
        public Task<bool> DezaktywujAsync(ISferaSession sesja, int twId, TrybDezaktywacji tryb, string nazwaFlagi,
            CancellationToken ct)
        {
            // Every mode except Dezaktywuj writes the flag, so the flag name is checked here,
            // before any thread switch or record load, and a blank name fails without touching the
            // record.
            if (tryb != TrybDezaktywacji.Dezaktywuj && string.IsNullOrWhiteSpace(nazwaFlagi))
                throw new ArgumentException("Tryb " + tryb + " wymaga nazwy flagi ze słownika GT.", nameof(nazwaFlagi));

            // Resolved before the thread switch so the delegate captures them; linia is used only
            // to describe a failure.
            var aplikacja = SferaDostep.Aplikacja(sesja);
            var linia = SferaDostep.Linia(sesja);

            // The whole load, modify and save sequence is one delegate handed to NaWatkuStaAsync
            // with ct. Nothing inside checks ct between steps.
            return sesja.NaWatkuStaAsync<bool>(() =>
            {
                // Declared outside try so finally can reach it; it stays null if loading throws.
                InsERT.Towar towar = null;
                try
                {
                    towar = KrokSfery.Daj("wczytanie kartoteki towaru", delegate
                    {
                        return (InsERT.Towar)aplikacja.Towary.Wczytaj(twId);
                    });
                    // A null load is reported as InvalidOperationException, and the catch handles
                    // it only if BledySfery.ZeSfery accepts it.
                    if (towar == null)
                        throw new InvalidOperationException("Sfera nie wczytała towaru " + twId + ".");

                    // This is the method's result: the Aktywny state before this call, letting a
                    // caller see whether the record was already inactive.
                    var przedTym = KrokSfery.Daj("odczyt stanu aktywności", delegate
                    {
                        return SferaDostep.Prawda(towar.Aktywny);
                    });

                    // TylkoNadajFlage leaves Aktywny untouched; the other two modes clear it.
                    if (tryb != TrybDezaktywacji.TylkoNadajFlage)
                        KrokSfery.Zrob("wyłączenie aktywności towaru", delegate { towar.Aktywny = false; });
                    // Worked cases: Dezaktywuj clears Aktywny without touching FlagaNazwa, and
                    // TylkoNadajFlage sets only FlagaNazwa. Any other mode does both. A name " X "
                    // is stored as "X".
                    if (tryb != TrybDezaktywacji.Dezaktywuj)
                        KrokSfery.Zrob("nadanie flagi", delegate { towar.FlagaNazwa = nazwaFlagi.Trim(); });

                    // Called once after all setters, so a setter that throws leaves the record
                    // unsaved.
                    KrokSfery.Zrob("zapis kartoteki towaru", delegate { towar.Zapisz(); });
                    return przedTym;
                }
                catch (Exception przyczyna) when (BledySfery.ZeSfery(przyczyna))
                {
                    // A busy record becomes KartotekaZajetaException carrying the id and the Sfera
                    // message, distinct from failures wrapped by Opakuj.
                    if (SferaDostep.Zajety(przyczyna))
                        throw new KartotekaZajetaException(twId, przyczyna.Message);
                    throw BledySfery.Opakuj(przyczyna, "Kartoteka towaru", twId, null, linia);
                }
                finally
                {
                    // Runs on success and failure alike, including when loading failed and towar
                    // is still null.
                    SferaDostep.Zwolnij(towar);
                }
            }, ct);
        }

        /// <summary>
        /// Sets a unit only when its argument is not null or whitespace, assigned untrimmed.
        /// Passing null for one leaves it as stored. Returns the previous units as "SprzedazJm=…,
        /// ZakupJm=…".
        /// </summary>
        public Task<string> UstawJednostkiAsync(ISferaSession sesja, int twId, string jmSprzedazy, string jmZakupu,
            CancellationToken ct)
        {
            var aplikacja = SferaDostep.Aplikacja(sesja);
            var linia = SferaDostep.Linia(sesja);

            return sesja.NaWatkuStaAsync<string>(() =>
            {
                InsERT.Towar towar = null;
                try
                {
                    towar = KrokSfery.Daj("wczytanie kartoteki towaru", delegate
                    {
                        return (InsERT.Towar)aplikacja.Towary.Wczytaj(twId);
                    });
                    if (towar == null)
                        throw new InvalidOperationException("Sfera nie wczytała towaru " + twId + ".");

                    var przed = KrokSfery.Daj("odczyt jednostek miary", delegate
                    {
                        return "SprzedazJm=" + SferaDostep.Tekst(towar.SprzedazJm) +
                               ", ZakupJm=" + SferaDostep.Tekst(towar.ZakupJm);
                    });

                    if (!string.IsNullOrWhiteSpace(jmSprzedazy))
                        KrokSfery.Zrob("ustawienie jednostki sprzedaży", delegate { towar.SprzedazJm = jmSprzedazy; });
                    if (!string.IsNullOrWhiteSpace(jmZakupu))
                        KrokSfery.Zrob("ustawienie jednostki zakupu", delegate { towar.ZakupJm = jmZakupu; });

                    // Zapisz runs even when both arguments were blank and no setter ran.
                    KrokSfery.Zrob("zapis kartoteki towaru", delegate { towar.Zapisz(); });
                    return przed;
                }
                catch (Exception przyczyna) when (BledySfery.ZeSfery(przyczyna))
                {
                    if (SferaDostep.Zajety(przyczyna))
                        throw new KartotekaZajetaException(twId, przyczyna.Message);
                    throw BledySfery.Opakuj(przyczyna, "Kartoteka towaru", twId, null, linia);
                }
                finally
                {
                    SferaDostep.Zwolnij(towar);
                }
            }, ct);
        }

        /// <summary>
        /// Each value is applied independently: a rate id only when it has a value, and the CN code
        /// only when not blank, after trimming. Calling with (null, 5, null) changes just
        /// ZakupVatId and returns the former three values.
        /// </summary>
        public Task<string> UstawVatICnAsync(ISferaSession sesja, int twId, int? vatSprzedazyId, int? vatZakupuId,
            string kodCn, CancellationToken ct)
        {
            var aplikacja = SferaDostep.Aplikacja(sesja);
            var linia = SferaDostep.Linia(sesja);

            return sesja.NaWatkuStaAsync<string>(() =>
            {
                InsERT.Towar towar = null;
                try
                {
                    towar = KrokSfery.Daj("wczytanie kartoteki towaru", delegate
                    {
                        return (InsERT.Towar)aplikacja.Towary.Wczytaj(twId);
                    });
                    if (towar == null)
                        throw new InvalidOperationException("Sfera nie wczytała towaru " + twId + ".");

                    // The before-image lists the three fields in fixed order, with formatting left
                    // to SferaDostep.Tekst.
                    var przed = KrokSfery.Daj("odczyt stawek VAT i kodu CN", delegate
                    {
                        return "SprzedazVatId=" + SferaDostep.Tekst(towar.SprzedazVatId) +
                               ", ZakupVatId=" + SferaDostep.Tekst(towar.ZakupVatId) +
                               ", CN=" + SferaDostep.Tekst(towar.IntrastatKodWgCN);
                    });

                    if (vatSprzedazyId.HasValue)
                        KrokSfery.Zrob("ustawienie stawki VAT sprzedaży",
                            delegate { towar.SprzedazVatId = vatSprzedazyId.Value; });
                    if (vatZakupuId.HasValue)
                        KrokSfery.Zrob("ustawienie stawki VAT zakupu",
                            delegate { towar.ZakupVatId = vatZakupuId.Value; });
                    if (!string.IsNullOrWhiteSpace(kodCn))
                        KrokSfery.Zrob("ustawienie kodu CN",
                            delegate { towar.IntrastatKodWgCN = kodCn.Trim(); });

                    // One save after all three optional setters; if any setter throws, Zapisz is
                    // skipped and the catch maps the error.
                    KrokSfery.Zrob("zapis kartoteki towaru", delegate { towar.Zapisz(); });
                    return przed;
                }
                catch (Exception przyczyna) when (BledySfery.ZeSfery(przyczyna))
                {
                    if (SferaDostep.Zajety(przyczyna))
                        throw new KartotekaZajetaException(twId, przyczyna.Message);
                    throw BledySfery.Opakuj(przyczyna, "Kartoteka towaru", twId, null, linia);
                }
                finally
                {
                    SferaDostep.Zwolnij(towar);
                }
            }, ct);
        }

        private static string Format(int wartosc)
        {
            return wartosc.ToString(CultureInfo.InvariantCulture);
        }
    }
}
