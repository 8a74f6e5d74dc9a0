/*
 * Converts text to plain 7-bit ASCII for an e-mail body. It decomposes to Unicode form D, drops
 * combining marks, maps a fixed set of characters to ASCII look-alikes, and discards anything else
 * above code 127.
 */
namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Tekst gotowy do wysłania jako treść maila, bez polskich znaków.
    /// </summary>
    public static class TekstDlaPoczty
    {
        public static string Ascii(string tekst)
        {
            if (string.IsNullOrEmpty(tekst))
            {
                return string.Empty;
            }

            // The capacity is only a starting size; an ellipsis expands to three characters and
            // the builder grows as needed.
            var wynik = new System.Text.StringBuilder(tekst.Length);
            // Form D splits 'ą' into 'a' plus a combining ogonek, which the mark check below
            // drops.
            string sprowadzony = tekst.Normalize(System.Text.NormalizationForm.FormD);
            for (int i = 0; i < sprowadzony.Length; i++)
            {
                char znak = sprowadzony[i];
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(znak)
                      == System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                switch (znak)
                {
                    // 'ł' and 'Ł' have no decomposition, so without these cases the filter below
                    // would delete them.
                    case 'ł':
                        wynik.Append('l');
                        continue;
                    case 'Ł':
                        wynik.Append('L');
                        continue;
                    case '–':
                    case '—':
                    case '−':
                        wynik.Append('-');
                        continue;
                    case '"':
                    case '“':
                    case '”':
                    case '„':
                        wynik.Append('"');
                        continue;
                    case '‘':
                    case '’':
                        wynik.Append('\'');
                        continue;
                    case '…':
                        wynik.Append("...");
                        continue;
                    case '\u00A0':
                        wynik.Append(' ');
                        continue;
                }
                // Emoji or Cyrillic are dropped silently, not replaced.
                if (znak <= 127)
                {
                    wynik.Append(znak);
                }
            }
            return wynik.ToString();
        }
    }
}
