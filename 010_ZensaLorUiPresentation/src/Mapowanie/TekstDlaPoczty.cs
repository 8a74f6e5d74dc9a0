namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Tekst w samym ASCII do wiadomości e-mail: litery z ogonkami bez znaków diakrytycznych, typograficzne
    /// myślniki, cudzysłowy, wielokropek i twarde spacje zamienione na zwykłe odpowiedniki. Pozostałe znaki
    /// spoza ASCII są pomijane.
    /// </summary>
    public static class TekstDlaPoczty
    {
        public static string Ascii(string tekst)
        {
            if (string.IsNullOrEmpty(tekst))
            {
                return string.Empty;
            }

            var wynik = new System.Text.StringBuilder(tekst.Length);
            // FormD splits letters such as "ą" into a base letter and a combining mark, and the
            // next check drops the mark. "ł" and "Ł" do not decompose this way, so the switch
            // below maps them by hand.
            string rozlozony = tekst.Normalize(System.Text.NormalizationForm.FormD);
            foreach (char znak in rozlozony)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(znak)
                    == System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }

                switch (znak)
                {
                    case 'ł': wynik.Append('l'); continue;
                    case 'Ł': wynik.Append('L'); continue;
                    case '–': case '—': case '−': wynik.Append('-'); continue;
                    case '"': case '“': case '”': case '„': wynik.Append('"'); continue;
                    case '‘': case '’': wynik.Append('\''); continue;
                    case '…': wynik.Append("..."); continue;
                    case '\u00A0': wynik.Append(' '); continue;
                }

                // Any other character above 127, such as arrows or emoji, is dropped rather than
                // replaced.
                if (znak <= 127)
                {
                    wynik.Append(znak);
                }
            }
            return wynik.ToString();
        }
    }
}
