/*
 * Builds licence function codes from task ids. The id is trimmed, separators become underscores,
 * Polish lowercase diacritics are stripped, other non-alphanumeric characters are dropped, and the
 * rest is upper-cased. The two-argument overload appends the full-licence suffix, and BrakFunkcji
 * embeds the code in an operator message.
 */
using System;
using System.Globalization;
using System.Text;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Kody funkcji licencji dla zadań migracji.
/// Kod to id zadania wielkimi literami, bez ogonków, z separatorami zamienionymi na '_';
/// licencja pełna dostaje sufiks <see cref="KoncowkaPelnej"/>.
/// </summary>
public static class KodyFunkcji
{
    public const string NazwaProgramu = "ATIMIGRACJAGT";

    public const string KoncowkaPelnej = "_PELNA";

    public static string Dla(string idZadania, bool licencjaPelna)
    {
        string kod = Dla(idZadania);
        return licencjaPelna ? kod + KoncowkaPelnej : kod;
    }

    public static string Dla(string idZadania)
    {
        // Null, empty or whitespace-only ids are rejected, so every caller, including BrakFunkcji,
        // throws ArgumentException for them.
        if (string.IsNullOrWhiteSpace(idZadania))
            throw new ArgumentException("Puste id zadania.", nameof(idZadania));

        var kod = new StringBuilder(idZadania.Length);
        foreach (char znak in idZadania.Trim())
        {
            // Each separator maps to its own underscore and runs are not collapsed, so "a..b"
            // becomes "A__B".
            if (znak == '.' || znak == '-' || znak == ' ' || znak == '_')
            {
                kod.Append('_');
                continue;
            }

            char bezOgonka = BezOgonka(znak);
            // Unmapped letters such as uppercase 'Ł' are kept and upper-cased, while characters
            // like '/' are dropped. "Import faktur.v2" gives "IMPORT_FAKTUR_V2", and an id like
            // "!!" gives an empty code.
            if (char.IsLetterOrDigit(bezOgonka))
                kod.Append(char.ToUpperInvariant(bezOgonka));
        }

        return kod.ToString();
    }

    /// <summary>
    /// Only lowercase letters are mapped, and both 'ź' and 'ż' become 'z'.
    /// </summary>
    private static char BezOgonka(char znak)
    {
        switch (znak)
        {
            case 'ą': return 'a';
            case 'ć': return 'c';
            case 'ę': return 'e';
            case 'ł': return 'l';
            case 'ń': return 'n';
            case 'ó': return 'o';
            case 'ś': return 's';
            case 'ź':
            case 'ż': return 'z';
            default: return znak;
        }
    }

    public static string BrakFunkcji(string idZadania) =>
        string.Format(CultureInfo.CurrentCulture,
            "Zadanie „{0}” (funkcja {1}) nie jest objęte tą licencją. Analiza działa dalej i jest pełna — ograniczony jest wyłącznie zapis. Skontaktuj się z PRIDEFEN, żeby dołączyć tę funkcję do licencji.",
            idZadania, Dla(idZadania));
}
