/*
 * Holds immutable models for the license panel: one for each feature of a license and one for the
 * license itself, which carries its list of features. Values are fixed in the constructors, and
 * flags, percentages, shares and texts are computed from them on every read. PozycjaLicencji picks
 * its main feature and counts its unlimited features by walking that list. ZNazwamiZKonta builds a
 * copy that differs only in its names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZensaLor.Ui.Presentation.Modele
{
    /// <summary>
    /// One feature: its usage against an optional limit, the module's last day and the days left,
    /// and an optional extra package.
    /// </summary>
    public sealed class PozycjaFunkcji
    {
        /// <summary>
        /// This shorter form works out the state from the module term through StanZTerminu and uses
        /// the defaults for consumption kind, renewal day and package.
        /// </summary>
        public PozycjaFunkcji(string kod, string nazwa, int uzyte, int? limit, string jednostka, string podpis, bool brakDanych, bool dostepna, DateTime? ostatniDzienModulu = null, int? pozostaloDniModulu = null, bool modulKonczySie = false, string opisTerminu = "")
            : this(kod, nazwa, uzyte, limit, jednostka, podpis, brakDanych, dostepna, ostatniDzienModulu, pozostaloDniModulu, modulKonczySie, opisTerminu, StanZTerminu(dostepna, ostatniDzienModulu, pozostaloDniModulu, modulKonczySie))
        {
        }

        /// <summary>
        /// Stores the values as given, without checks; only a null term description is replaced by
        /// an empty string.
        /// </summary>
        public PozycjaFunkcji(string kod, string nazwa, int uzyte, int? limit, string jednostka, string podpis, bool brakDanych, bool dostepna, DateTime? ostatniDzienModulu, int? pozostaloDniModulu, bool modulKonczySie, string opisTerminu, StanFunkcji stan,
            RodzajZuzyciaFunkcji rodzajZuzycia = RodzajZuzyciaFunkcji.Sztuki, DateTime? dzienOdnowienia = null, PakietDodatkowy pakiet = null)
        {
            Stan = stan;
            RodzajZuzycia = rodzajZuzycia;
            DzienOdnowienia = dzienOdnowienia;
            Pakiet = pakiet;
            Kod = kod;
            Nazwa = nazwa;
            Uzyte = uzyte;
            Limit = limit;
            Jednostka = jednostka;
            Podpis = podpis;
            BrakDanych = brakDanych;
            Dostepna = dostepna;
            OstatniDzienModulu = ostatniDzienModulu;
            PozostaloDniModulu = pozostaloDniModulu;
            ModulKonczySie = modulKonczySie;
            OpisTerminu = opisTerminu ?? string.Empty;
        }

        public string Kod { get; }
        public string Nazwa { get; }
        public int Uzyte { get; }
        public int? Limit { get; }
        public string Jednostka { get; }
        public string Podpis { get; }
        public bool BrakDanych { get; }
        public bool Dostepna { get; }
        /// <summary>
        /// A limit of zero or less counts as no limit, the same as null.
        /// </summary>
        public bool MaLimit => Limit.HasValue && Limit.Value > 0;
        public DateTime? OstatniDzienModulu { get; }
        public int? PozostaloDniModulu { get; }
        public bool ModulKonczySie { get; }
        public string OpisTerminu { get; }
        public bool MaTermin => OstatniDzienModulu.HasValue;
        /// <summary>
        /// Counts as expired only when a last day is known and exactly zero days remain; a null day
        /// count does not count as expired.
        /// </summary>
        public bool ModulWygasl => MaTermin && PozostaloDniModulu == 0;
        public StanFunkcji Stan { get; }
        public RodzajZuzyciaFunkcji RodzajZuzycia { get; }
        public bool RozliczanaWTokenach => RodzajZuzycia == RodzajZuzyciaFunkcji.Tokeny;
        public DateTime? DzienOdnowienia { get; }
        public PakietDodatkowy Pakiet { get; }

        public double? ProcentZuzycia
        {
            get
            {
                // Returns null when there is no positive limit or the data is missing, so the view
                // can tell "unknown" apart from 0%.
                if (!MaLimit || BrakDanych)
                    return null;

                // Rounds down to one decimal: 7 used of 30 gives floor(233.33)/10 = 23.3. The
                // clamp makes 45 of 30 show 100 and negative usage show 0.
                var surowy = Math.Floor(1000d * Uzyte / Limit.Value) / 10d;
                return Math.Min(100d, Math.Max(0d, surowy));
            }
        }

        /// <summary>
        /// Counts as reached at or above the limit, so 30 of 30 counts.
        /// </summary>
        public bool LimitWykorzystany => MaLimit && !BrakDanych && Uzyte >= Limit.Value;
        /// <summary>
        /// True only when the limit is used up and there is a package that is not itself exhausted.
        /// </summary>
        public bool DzialaZPakietu => LimitWykorzystany && Pakiet != null && !Pakiet.Wyczerpany;

        private static StanFunkcji StanZTerminu(bool dostepna, DateTime? ostatniDzienModulu, int? pozostaloDniModulu, bool modulKonczySie)
        {
            // The order of checks matters: expiry wins over being outside the license, which wins
            // over ending soon. So an unavailable feature whose module has 0 days left is Wygasla,
            // not PozaLicencja.
            if (ostatniDzienModulu.HasValue && pozostaloDniModulu == 0)
                return StanFunkcji.Wygasla;
            if (!dostepna)
                return StanFunkcji.PozaLicencja;
            return modulKonczySie ? StanFunkcji.KonczySie : StanFunkcji.Aktywna;
        }
    }

    /// <summary>
    /// One license as shown in the panel; it is immutable, and ZNazwamiZKonta makes renamed copies
    /// of it.
    /// </summary>
    public sealed class PozycjaLicencji
    {
        private readonly string _nazwaDoPokazania;

        /// <summary>
        /// Only assigns the values. funkcje must not be null, because FunkcjaGlowna and
        /// FunkcjeBezLimitu loop over it.
        /// </summary>
        public PozycjaLicencji(string nazwaProgramu, string poziom, string typ, StanPanelu stan, string etykietaStanu, string zdanie, string klucz, DateTime? waznaDo, int dniDoKonca, int dniOkresu, int dniOffline, int limitOffline, DateTime ostatniaSync, int urzadzeniaUzyte, int urzadzeniaMax, bool jestDemo, bool pracujeBezPolaczenia, bool moznaPrzedluzyc, IReadOnlyList<PozycjaFunkcji> funkcje, bool moznaDoplacic = false, bool odnawiaSieSama = false, bool maLicencje = true,
            bool? aktywowanaTutaj = null, string kodPoziomu = null, bool wymagaNowejLicencji = false, bool zablokowanaZmianaCzasu = false, bool zListyKonta = false, bool zakonczona = false, string nazwaDoPokazania = null)
        {
            _nazwaDoPokazania = nazwaDoPokazania;
            Zakonczona = zakonczona;
            ZListyKonta = zListyKonta;
            ZablokowanaZmianaCzasu = zablokowanaZmianaCzasu;
            WymagaNowejLicencji = wymagaNowejLicencji;
            KodPoziomu = kodPoziomu;
            NazwaProgramu = nazwaProgramu;
            Poziom = poziom;
            Typ = typ;
            Stan = stan;
            EtykietaStanu = etykietaStanu;
            Zdanie = zdanie;
            Klucz = klucz;
            WaznaDo = waznaDo;
            DniDoKonca = dniDoKonca;
            DniOkresu = dniOkresu;
            DniOffline = dniOffline;
            LimitOffline = limitOffline;
            OstatniaSync = ostatniaSync;
            UrzadzeniaUzyte = urzadzeniaUzyte;
            UrzadzeniaMax = urzadzeniaMax;
            JestDemo = jestDemo;
            PracujeBezPolaczenia = pracujeBezPolaczenia;
            MoznaPrzedluzyc = moznaPrzedluzyc;
            Funkcje = funkcje;
            MoznaDoplacic = moznaDoplacic;
            OdnawiaSieSama = odnawiaSieSama;
            MaLicencje = maLicencje;
            AktywowanaTutaj = aktywowanaTutaj;
        }

        public bool? AktywowanaTutaj { get; }
        public bool MaLicencje { get; }
        public bool WymagaNowejLicencji { get; }
        public bool ZablokowanaZmianaCzasu { get; }
        public bool ZListyKonta { get; }
        public bool Zakonczona { get; }
        /// <summary>
        /// Shown in history only for a finished license that came from the account list and is not
        /// blocked because of a clock change.
        /// </summary>
        public bool WHistorii => Zakonczona && ZListyKonta && !ZablokowanaZmianaCzasu;

        public string NazwaProgramu { get; }
        /// <summary>
        /// Falls back to the program name when no display name is set.
        /// </summary>
        public string NazwaDoPokazania => !string.IsNullOrWhiteSpace(_nazwaDoPokazania) ? _nazwaDoPokazania : NazwaProgramu;

        public PozycjaLicencji ZNazwamiZKonta(string nazwaHandlowa, string poziom)
        {
            // Copies every value except the tier and the display name, which take the trimmed
            // arguments when they are not blank and keep the current ones otherwise; the program
            // name itself never changes.
            return new PozycjaLicencji(
                NazwaProgramu,
                string.IsNullOrWhiteSpace(poziom) ? Poziom : poziom.Trim(),
                Typ, Stan, EtykietaStanu, Zdanie, Klucz, WaznaDo, DniDoKonca, DniOkresu, DniOffline, LimitOffline,
                OstatniaSync, UrzadzeniaUzyte, UrzadzeniaMax, JestDemo, PracujeBezPolaczenia, MoznaPrzedluzyc, Funkcje,
                MoznaDoplacic, OdnawiaSieSama, MaLicencje, AktywowanaTutaj, KodPoziomu, WymagaNowejLicencji,
                ZablokowanaZmianaCzasu, ZListyKonta, Zakonczona,
                string.IsNullOrWhiteSpace(nazwaHandlowa) ? _nazwaDoPokazania : nazwaHandlowa.Trim());
        }

        public string Poziom { get; }
        public string KodPoziomu { get; }
        public string Typ { get; }
        public StanPanelu Stan { get; }
        public string EtykietaStanu { get; }
        public string Zdanie { get; }
        public string Klucz { get; }
        public DateTime? WaznaDo { get; }
        public int DniDoKonca { get; }
        public int DniOkresu { get; }
        public int DniOffline { get; }
        public int LimitOffline { get; }
        public DateTime OstatniaSync { get; }
        public int UrzadzeniaUzyte { get; }
        public int UrzadzeniaMax { get; }
        public bool JestDemo { get; }
        public bool PracujeBezPolaczenia { get; }
        public bool MoznaPrzedluzyc { get; }
        public bool MoznaDoplacic { get; }
        public bool OdnawiaSieSama { get; }
        public IReadOnlyList<PozycjaFunkcji> Funkcje { get; }

        private static readonly CultureInfo Polski = new CultureInfo("pl-PL");

        /// <summary>
        /// Never negative: 40 offline days used against a limit of 30 leaves 0.
        /// </summary>
        public int DniOfflineZostalo => Math.Max(0, LimitOffline - DniOffline);
        /// <summary>
        /// Without a license the validity bar is empty (0).
        /// </summary>
        public double UdzialWaznosci => MaLicencje ? Udzial(DniDoKonca, DniOkresu) : 0;
        public double UdzialOffline => Udzial(DniOfflineZostalo, LimitOffline);

        /// <summary>
        /// Shows the day, the full Polish month name and the year, or "bez terminu" when there is
        /// no end date.
        /// </summary>
        public string WaznaDoTekst => WaznaDo.HasValue ? WaznaDo.Value.ToString("d MMMM yyyy", Polski) : "bez terminu";

        public string OstatniaSyncTekst
        {
            get
            {
                // DateTime.MinValue means no sync has happened; otherwise the stored time is
                // treated as UTC and shown in the machine's local time.
                if (OstatniaSync != DateTime.MinValue)
                    return JakoUtc(OstatniaSync).ToLocalTime().ToString("dd.MM.yyyy, HH:mm", Polski);
                return ZListyKonta ? "brak danych z tego komputera" : "nigdy";
            }
        }

        private static DateTime JakoUtc(DateTime data)
        {
            // An Unspecified kind is read as UTC, not as local time.
            return data.Kind == DateTimeKind.Local ? data.ToUniversalTime() : DateTime.SpecifyKind(data, DateTimeKind.Utc);
        }

        /// <summary>
        /// A maximum of zero or less means the device count is unknown.
        /// </summary>
        public string UrzadzeniaTekst => UrzadzeniaMax <= 0 ? "brak danych" : UrzadzeniaUzyte.ToString(Polski) + " z " + UrzadzeniaMax.ToString(Polski);
        public string UrzadzeniaWKolku => UrzadzeniaMax <= 0 ? "?" : UrzadzeniaTekst;
        public string DniDoKoncaTekst => DniDoKonca.ToString(Polski);
        public string DniOfflineZostaloTekst => DniOfflineZostalo.ToString(Polski);
        public PozycjaFunkcji FunkcjaGlowna
        {
            get
            {
                // Picks the feature with the highest used/limit ratio among those with a positive
                // limit and data. The comparison is strict, so in a tie (5/10 and 10/20) the
                // earlier feature stays. The result is null when no feature qualifies.
                PozycjaFunkcji najdalejWyczerpana = null;
                // Starts below zero so that a feature with 0 used can still be picked.
                double najwiekszeZuzycie = -1;
                foreach (var f in Funkcje)
                {
                    if (!f.MaLimit || f.BrakDanych)
                        continue;
                    // Unlike ProcentZuzycia, this ratio is not rounded or clamped, so usage over
                    // the limit ranks higher.
                    double procent = (double)f.Uzyte / f.Limit.Value;
                    if (procent > najwiekszeZuzycie)
                    {
                        najwiekszeZuzycie = procent;
                        najdalejWyczerpana = f;
                    }
                }
                return najdalejWyczerpana;
            }
        }
        public int FunkcjeBezLimitu
        {
            get
            {
                int n = 0;
                foreach (var f in Funkcje)
                {
                    // Counts only available features that have neither a positive limit nor a
                    // module end date.
                    if (f.Dostepna && !f.MaLimit && !f.MaTermin)
                        n++;
                }
                return n;
            }
        }

        private static double Udzial(int licznik, int mianownik)
        {
            // A denominator of zero or less gives a full bar (1), for example when the period
            // length or the offline limit is not known.
            if (mianownik <= 0)
                return 1;
            double u = (double)licznik / mianownik;
            // Clamps to 0–1: 15 days left of a 30-day period gives 0.5, and 40 of 30 gives 1.
            return u < 0 ? 0 : u > 1 ? 1 : u;
        }
    }
}
