/*
 * Checks, normalizes and formats phone numbers typed by a user. Sprawdz keeps only ASCII digits,
 * decides whether the input has an international prefix ("+" or "00"), and grades it into a
 * WerdyktTelefonu. Without a prefix, exactly nine digits are read as a Polish number and longer
 * input as one that starts with a country code. A table of country codes with national lengths
 * drives the length check. Poprawny and Podpowiedz build on Sprawdz, while Normalizuj and
 * DoPokazania produce a "+" form and a spaced display form.
 */
namespace ZensaLor.Walidacja
{
    public static class NumerTelefonu
    {
        public const string KierunkowyDomyslny = "+48";

        /// <summary>
        /// Nine digits without a prefix count as a Polish national number, and Normalizuj adds +48
        /// to them.
        /// </summary>
        public const int CyfrWNumerzePolskim = 9;

        public const int MaksimumCyfrE164 = 15;

        public const int MinimumCyfrZKierunkowym = 8;

        public const int MaksymalnaDlugoscPola = 50;

        public static WerdyktTelefonu Sprawdz(string wartosc)
        {
            if (string.IsNullOrWhiteSpace(wartosc))
            {
                return WerdyktTelefonu.Puste;
            }
            string cyfry = SameCyfry(wartosc);
            if (cyfry.Length == 0)
            {
                return WerdyktTelefonu.Puste;
            }
            // Checked on all digits, before any leading "00" is removed.
            if (cyfry.Length > MaksimumCyfrE164)
            {
                return WerdyktTelefonu.ZaDlugi;
            }
            // Examples without a prefix: "601 234 567" gives WPorzadku, "123456789" gives
            // Wypelniacz, and "48601234567" (11 digits) is checked as code plus number.
            if (!MaPrefiks(wartosc))
            {
                if (cyfry.Length < CyfrWNumerzePolskim)
                {
                    return WerdyktTelefonu.ZaKrotki;
                }
                if (cyfry.Length > CyfrWNumerzePolskim)
                {
                    return SprawdzZKierunkowym(ObetnijZeroZero(cyfry));
                }
                if (!CzyWypelniacz(cyfry))
                {
                    return WerdyktTelefonu.WPorzadku;
                }
                return WerdyktTelefonu.Wypelniacz;
            }
            // Example: "0048 601 234 567" becomes "48601234567" (11 digits), which then goes to
            // the country check.
            string zKierunkowym = ObetnijZeroZero(cyfry);
            if (zKierunkowym.Length < MinimumCyfrZKierunkowym)
            {
                return WerdyktTelefonu.ZaKrotki;
            }
            return SprawdzZKierunkowym(zKierunkowym);
        }

        public static bool Poprawny(string wartosc)
        {
            return Sprawdz(wartosc) == WerdyktTelefonu.WPorzadku;
        }

        public static string Normalizuj(string wartosc)
        {
            if (string.IsNullOrWhiteSpace(wartosc))
            {
                return string.Empty;
            }
            string cyfry = SameCyfry(wartosc);
            // Input with no digits is returned trimmed, so "abc" stays "abc".
            if (cyfry.Length == 0)
            {
                return wartosc.Trim();
            }
            if (MaPrefiks(wartosc))
            {
                return "+" + ObetnijZeroZero(cyfry);
            }
            // Example: "601234567" becomes "+48601234567". Other lengths without a prefix only get
            // "+", so "12345678" becomes "+12345678".
            if (cyfry.Length == CyfrWNumerzePolskim)
            {
                return KierunkowyDomyslny + cyfry;
            }
            return "+" + ObetnijZeroZero(cyfry);
        }

        public static string Podpowiedz(string wartosc)
        {
            switch (Sprawdz(wartosc))
            {
                case WerdyktTelefonu.WPorzadku:
                    // Null is returned only for a valid number, and every other verdict gets a
                    // hint.
                    return null;
                case WerdyktTelefonu.Puste:
                    return "Podaj numer telefonu z numerem kierunkowym, na przykład +48 601 234 567.";
                case WerdyktTelefonu.ZaKrotki:
                    return "Numer jest za krótki. Podaj go z numerem kierunkowym, na przykład +48 601 234 567.";
                case WerdyktTelefonu.ZaDlugi:
                    return "Numer jest za długi - sprawdź, czy nie wpisała się dodatkowa cyfra.";
                case WerdyktTelefonu.ZlaDlugoscDlaKraju:
                    return "Numer nie zgadza się z długością numerów w tym kraju. Sprawdź, czy nie brakuje cyfry.";
                case WerdyktTelefonu.Wypelniacz:
                    return "To nie wygląda na prawdziwy numer. Potrzebujemy numeru, pod którym zastaniemy Cię w sprawie licencji.";
                default:
                    return "Sprawdź numer telefonu.";
            }
        }

        public static string DoPokazania(string wartosc)
        {
            string normalny = Normalizuj(wartosc);
            // Empty results and text without "+" are returned unformatted.
            if (normalny.Length == 0 || normalny[0] != '+')
            {
                return normalny;
            }
            string cyfry = SameCyfry(normalny);
            Kraj kraj = RozpoznajKierunkowy(cyfry);
            if (kraj == null)
            {
                return normalny;
            }
            string krajowe = cyfry.Substring(kraj.Kierunkowy.Length);
            System.Text.StringBuilder builder = new System.Text.StringBuilder("+").Append(kraj.Kierunkowy);
            // Example: "+15551234567" has code "1" and national part "5551234567". A space goes
            // before every third digit, giving "+1 555 123 456 7".
            for (int i = 0; i < krajowe.Length; i++)
            {
                if (i % 3 == 0)
                {
                    builder.Append(' ');
                }
                builder.Append(krajowe[i]);
            }
            return builder.ToString();
        }

        private static WerdyktTelefonu SprawdzZKierunkowym(string cyfry)
        {
            if (cyfry.Length > MaksimumCyfrE164)
            {
                return WerdyktTelefonu.ZaDlugi;
            }
            Kraj kraj = RozpoznajKierunkowy(cyfry);
            if (kraj == null)
            {
                // For an unknown code, any number of at least 8 digits passes unless the whole
                // digit string looks like filler.
                if (cyfry.Length < MinimumCyfrZKierunkowym)
                {
                    return WerdyktTelefonu.ZaKrotki;
                }
                if (!CzyWypelniacz(cyfry))
                {
                    return WerdyktTelefonu.WPorzadku;
                }
                return WerdyktTelefonu.Wypelniacz;
            }
            string krajowe = cyfry.Substring(kraj.Kierunkowy.Length);
            // Only too few national digits are rejected. More are accepted while the total stays
            // within 15, so "+48 6012345678" gives WPorzadku.
            if (krajowe.Length < kraj.CyfrKrajowych)
            {
                return WerdyktTelefonu.ZlaDlugoscDlaKraju;
            }
            // The filler test looks only at the national part, so "+48 111111111" gives
            // Wypelniacz.
            if (!CzyWypelniacz(krajowe))
            {
                return WerdyktTelefonu.WPorzadku;
            }
            return WerdyktTelefonu.Wypelniacz;
        }

        private static Kraj RozpoznajKierunkowy(string cyfry)
        {
            Kraj best = null;
            foreach (Kraj kraj in ZnaneKraje)
            {
                // The longest matching code wins. With the strict comparison, a tie keeps the
                // entry that comes first in the table.
                if (cyfry.StartsWith(kraj.Kierunkowy, System.StringComparison.Ordinal)
                    && (best == null || kraj.Kierunkowy.Length > best.Kierunkowy.Length))
                {
                    best = kraj;
                }
            }
            return best;
        }

        private static bool MaPrefiks(string wartosc)
        {
            // Leading whitespace is ignored, so " +48…" still counts as prefixed.
            string poczatek = wartosc.TrimStart();
            return poczatek.StartsWith("+", System.StringComparison.Ordinal) || poczatek.StartsWith("00", System.StringComparison.Ordinal);
        }

        private static string ObetnijZeroZero(string cyfry)
        {
            if (!cyfry.StartsWith("00", System.StringComparison.Ordinal))
            {
                return cyfry;
            }
            // Removes a single leading "00" only.
            return cyfry.Substring(2);
        }

        private static bool CzyWypelniacz(string cyfry)
        {
            // Fewer than four digits never count as filler.
            if (cyfry.Length < 4)
            {
                return false;
            }
            bool wszystkieTakieSame = true;
            bool narastajaco = true;
            for (int i = 1; i < cyfry.Length; i++)
            {
                if (cyfry[i] != cyfry[0])
                {
                    wszystkieTakieSame = false;
                }
                // Each digit must be exactly one above the previous one: "3456" counts as
                // ascending, while "9012" does not, because there is no wrap after 9.
                if (cyfry[i] != cyfry[i - 1] + 1)
                {
                    narastajaco = false;
                }
            }
            return wszystkieTakieSame || narastajaco;
        }

        public static string SameCyfry(string wartosc)
        {
            if (string.IsNullOrEmpty(wartosc))
            {
                return string.Empty;
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder(wartosc.Length);
            foreach (char znak in wartosc)
            {
                // Only ASCII '0'–'9' are kept, and other Unicode digits are dropped.
                if (znak >= '0' && znak <= '9')
                {
                    builder.Append(znak);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// The second value is the minimum number of national digits required after the code.
        /// </summary>
        private static readonly Kraj[] ZnaneKraje = new Kraj[]
        {
            new Kraj("48", CyfrWNumerzePolskim),
            new Kraj("49", 10), new Kraj("420", 9), new Kraj("421", 9), new Kraj("380", 9),
            new Kraj("370", 8), new Kraj("371", 8), new Kraj("372", 7), new Kraj("44", 10),
            new Kraj("353", 9), new Kraj("31", 9), new Kraj("32", 9), new Kraj("33", 9),
            new Kraj("34", 9), new Kraj("39", 9), new Kraj("43", 10), new Kraj("41", 9),
            new Kraj("45", 8), new Kraj("46", 9), new Kraj("47", 8), new Kraj("358", 9),
            new Kraj("36", 9), new Kraj("40", 9), new Kraj("359", 8), new Kraj("385", 8),
            new Kraj("386", 8), new Kraj("1", 10)
        };

        private sealed class Kraj
        {
            public Kraj(string kierunkowy, int cyfrKrajowych)
            {
                Kierunkowy = kierunkowy;
                CyfrKrajowych = cyfrKrajowych;
            }

            public string Kierunkowy { get; }

            public int CyfrKrajowych { get; }
        }
    }
}
