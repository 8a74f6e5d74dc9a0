using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Data.GtCommands;

/// <summary>
/// Budowanie JEDNOSTKOWYCH par komend (<c>data</c> + <c>cofnięcie</c>): nazwa obiektu sprawdzana
/// znak po znaku, wartość przez funkcję typowaną.
/// </summary>
public static class SqlKomendy
{
    /// <summary>Zbudowany zestaw jednej operacji narzędzia — <c>data</c> + <c>cofnięcie</c>.</summary>
    /// <param name="tabela">Nazwa tabeli — sprawdzana znak po znaku.</param>
    /// <param name="kolumnaKlucza">Kolumna klucza identyfikującego wiersz.</param>
    /// <param name="klucz">Wartość klucza wiersza.</param>
    /// <param name="kolumna">Nazwa kolumny aktualizowanej.</param>
    /// <param name="nowaWartosc">Wartość „po” (data).</param>
    /// <param name="staraWartosc">Wartość „przed” (cofnięcie).</param>
    /// <param name="opis">Opis komendy do logu.</param>
    /// <returns>Para komend z obu stron.</returns>
    public static SqlWrite Aktualizuj(
        string tabela,
        string kolumnaKlucza,
        object klucz,
        string kolumna,
        object? nowaWartosc,
        object? staraWartosc,
        string? opis = null)
    {
        // Table and column names are concatenated into the text, so each one is checked before
        // use; values never are.
        SprawdzNazwe(tabela, nameof(tabela));
        SprawdzNazwe(kolumnaKlucza, nameof(kolumnaKlucza));
        SprawdzNazwe(kolumna, nameof(kolumna));

        // Nazwy obiektów sprawdzone (SprawdzNazwe). Wartość jako parametr — nie sklejona z tekstu.
        var data = "UPDATE " + tabela + " SET " + kolumna + " = @nowa WHERE " + kolumnaKlucza + " = @klucz;";
        // The undo command carries literals instead of parameters so that it can be run later on
        // its own, without the parameter object.
        var cofniecie = "UPDATE " + tabela + " SET " + kolumna + " = " + Literal(staraWartosc) +
                        " WHERE " + kolumnaKlucza + " = " + Literal(klucz) + ";";

        return new SqlWrite(
            data,
            cofniecie,
            opis ?? (tabela + "." + kolumna + " dla " + kolumnaKlucza + "=" + Literal(klucz)),
            new { nowa = nowaWartosc ?? DBNull.Value, klucz });
    }

    /// <summary>
    /// Aktualizacja WIELU kolumn jednego wiersza — cofnięcie przywraca wszystkie kolumny razem.
    /// </summary>
    /// <param name="tabela">Nazwa tabeli — sprawdzana znak po znaku.</param>
    /// <param name="kolumnaKlucza">Kolumna klucza identyfikującego wiersz.</param>
    /// <param name="klucz">Wartość klucza wiersza.</param>
    /// <param name="noweWartosci">Nazwa kolumny → wartość „po".</param>
    /// <param name="stareWartosci">Nazwa kolumny → wartość „przed" (cofnięcie, R4).</param>
    /// <param name="opis">Opis komendy do logu.</param>
    /// <returns>Para komend z obu stron.</returns>
    public static SqlWrite AktualizujWiele(
        string tabela,
        string kolumnaKlucza,
        object klucz,
        IDictionary<string, object?> noweWartosci,
        IDictionary<string, object?> stareWartosci,
        string? opis = null)
    {
        SprawdzNazwe(tabela, nameof(tabela));
        SprawdzNazwe(kolumnaKlucza, nameof(kolumnaKlucza));
        // With no columns the SET list would be empty and the UPDATE invalid.
        if (noweWartosci is null || noweWartosci.Count == 0)
            throw new ArgumentException("Brak kolumn do aktualizacji.", nameof(noweWartosci));
        if (stareWartosci is null)
            throw new ArgumentException("Aktualizacja bez wartości „przed” nie da się cofnąć (R4).", nameof(stareWartosci));

        var parametry = new Dictionary<string, object?> { { "klucz", klucz } };
        var zestawData = new List<string>();
        var zestawCofniecie = new List<string>();
        var i = 0;
        foreach (var para in noweWartosci)
        {
            SprawdzNazwe(para.Key, "kolumna");
            // Every column being changed must have a "before" value, otherwise the undo would
            // leave that column altered.
            if (!stareWartosci.ContainsKey(para.Key))
                throw new ArgumentException("Brak wartości „przed” dla kolumny " + para.Key + " (R4).", nameof(stareWartosci));
            // Parameters are named w0, w1, … so column names never become parameter names.
            var nazwa = "w" + i++;
            zestawData.Add(para.Key + " = @" + nazwa);
            parametry[nazwa] = para.Value ?? DBNull.Value;
            zestawCofniecie.Add(para.Key + " = " + Literal(stareWartosci[para.Key]));
        }

        // Cofnięcie z literałami, nie z parametrami — komenda jest kompletna sama w sobie.
        var data = "UPDATE " + tabela + " SET " + string.Join(", ", zestawData) +
                   " WHERE " + kolumnaKlucza + " = @klucz;";
        var cofniecie = "UPDATE " + tabela + " SET " + string.Join(", ", zestawCofniecie) +
                        " WHERE " + kolumnaKlucza + " = " + Literal(klucz) + ";";

        return new SqlWrite(
            data,
            cofniecie,
            opis ?? (tabela + " dla " + kolumnaKlucza + "=" + Literal(klucz)),
            parametry);
    }

    /// <summary>
    /// Usunięcie wiersza po kluczu z cofnięciem — cofnięcie to <c>INSERT</c> pełnego wiersza „przed”,
    /// przy kolumnie identity otoczony <c>SET IDENTITY_INSERT</c>.
    /// </summary>
    public static SqlWrite Usun(
        string tabela,
        string kolumnaKlucza,
        object klucz,
        IDictionary<string, object?> wiersz,
        string? opis = null,
        bool maIdentity = true)
    {
        SprawdzNazwe(tabela, nameof(tabela));
        SprawdzNazwe(kolumnaKlucza, nameof(kolumnaKlucza));
        if (wiersz is null || wiersz.Count == 0)
            throw new ArgumentException("Usunięcie bez pełnego wiersza nie da się cofnąć (R4).", nameof(wiersz));

        // The column order is taken once, so the column list and the VALUES list in the INSERT
        // always line up.
        var kolumny = wiersz.Keys.ToArray();
        foreach (var kolumna1 in kolumny)
            SprawdzNazwe(kolumna1, "kolumna");

        var data = "DELETE FROM " + tabela + " WHERE " + kolumnaKlucza + " = @klucz;";
        var cofniecie = new System.Text.StringBuilder();
        // Pola identity trzeba WPISAĆ, inaczej INSERT tworzy NOWY identyfikator. Tabele bez
        // identity nie dostają SET IDENTITY_INSERT — komenda by nie przeszła.
        if (maIdentity)
            cofniecie.Append("SET IDENTITY_INSERT ").Append(tabela).AppendLine(" ON;");
        cofniecie.Append("INSERT INTO ").Append(tabela).Append(" (")
            .Append(string.Join(", ", kolumny)).AppendLine(")")
            .Append("VALUES (")
            .Append(string.Join(", ", kolumny.Select(k => Literal(wiersz[k]))))
            .AppendLine(");");
        if (maIdentity)
            cofniecie.Append("SET IDENTITY_INSERT ").Append(tabela).Append(" OFF;");

        return new SqlWrite(
            data,
            cofniecie.ToString().TrimEnd(),
            opis ?? ("usunięcie z " + tabela + " dla " + kolumnaKlucza + "=" + Literal(klucz)),
            new { klucz });
    }

    /// <summary>
    /// Usunięcie z warunkiem po KILKU kolumnach — dla tabel, w których wiersz identyfikuje klucz złożony.
    /// </summary>
    /// <param name="tabela">Nazwa tabeli — sprawdzana znak po znaku.</param>
    /// <param name="klucze">Kolumny warunku WHERE i ich wartości.</param>
    /// <param name="wiersz">Pełny wiersz „przed" (cofnięcie przez INSERT, R4).</param>
    /// <param name="opis">Opis komendy do logu.</param>
    /// <returns>Para komend z obu stron.</returns>
    public static SqlWrite UsunPoKluczach(
        string tabela,
        IDictionary<string, object?> klucze,
        IDictionary<string, object?> wiersz,
        string? opis = null)
    {
        SprawdzNazwe(tabela, nameof(tabela));
        if (klucze is null || klucze.Count == 0)
            throw new ArgumentException("Brak kolumn klucza.", nameof(klucze));
        if (wiersz is null || wiersz.Count == 0)
            throw new ArgumentException("Usunięcie bez pełnego wiersza nie da się cofnąć (R4).", nameof(wiersz));

        var warunki = new List<string>();
        var warunkiLit = new List<string>();
        var parametry = new Dictionary<string, object?>();
        var i = 0;
        // Each key column appears both as a parameter in the delete and as a literal in the log
        // description, in the same order.
        foreach (var k in klucze)
        {
            SprawdzNazwe(k.Key, "kolumna klucza");
            var nazwa = "k" + i++;
            warunki.Add(k.Key + " = @" + nazwa);
            parametry[nazwa] = k.Value;
            warunkiLit.Add(k.Key + " = " + Literal(k.Value));
        }

        foreach (var kolumna1 in wiersz.Keys)
            SprawdzNazwe(kolumna1, "kolumna");

        var data = "DELETE FROM " + tabela + " WHERE " + string.Join(" AND ", warunki) + ";";
        var kolumny = wiersz.Keys.ToArray();
        // There is no IDENTITY_INSERT here, so this undo suits only tables where the key columns
        // are written explicitly.
        var cofniecie = new StringBuilder()
            .Append("INSERT INTO ").Append(tabela).Append(" (")
            .Append(string.Join(", ", kolumny)).AppendLine(")")
            .Append("VALUES (")
            .Append(string.Join(", ", kolumny.Select(x => Literal(wiersz[x]))))
            .Append(");").ToString();

        return new SqlWrite(
            data,
            cofniecie,
            opis ?? ("usunięcie z " + tabela + " dla " + string.Join(" i ", warunkiLit)),
            parametry);
    }

    /// <summary>
    /// Wartość nadaje TYP — funkcja typowana: tekst w apostrofach z podwojonymi
    /// apostrofami, liczby w kulturze niezmiennej, NULL, data w formacie ISO.
    /// </summary>
    /// <param name="wartosc">Wartość do zapisania w formacie T-SQL.</param>
    /// <returns>Literał T-SQL.</returns>
    public static string Literal(object? wartosc)
    {
        // DBNull is treated like null because values read from the database come as DBNull.
        if (wartosc is null || wartosc is DBNull)
            return "NULL";

        // bool is checked before the integer types because T-SQL bit takes 1 and 0, not True and
        // False.
        if (wartosc is bool b)
            return b ? "1" : "0";

        // The ISO form with T is read the same way under any SQL Server language setting, e.g.
        // 2020-01-05 14:30:00.123 becomes '2020-01-05T14:30:00.123'.
        if (wartosc is DateTime data)
            return "'" + data.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";

        // Liczby ZAWSZE z kropką jako separatorem, niezależnie od kultury.
        if (wartosc is decimal dec)
            return dec.ToString(CultureInfo.InvariantCulture);
        // The "R" format writes a double so that it reads back to the same value, e.g. 0.1 stays
        // 0.1 instead of being rounded to fewer digits.
        if (wartosc is double d)
            return d.ToString("R", CultureInfo.InvariantCulture);
        if (wartosc is float f)
            return f.ToString("R", CultureInfo.InvariantCulture);

        // byte[] → literał 0x... T-SQL (varbinary).
        if (wartosc is byte[] bufor)
            return "0x" + string.Concat(bufor.Select(bajt => bajt.ToString("x2", CultureInfo.InvariantCulture)));

        // A Guid is written as a quoted string in "D" form, which SQL Server converts to
        // uniqueidentifier.
        if (wartosc is Guid guid)
            return "'" + guid.ToString("D") + "'";

        if (wartosc is sbyte or byte or short or ushort or int or uint or long or ulong)
            return Convert.ToString(wartosc, CultureInfo.InvariantCulture)!;

        // Anything else becomes an N'' Unicode string with apostrophes doubled, e.g. O'Brien
        // becomes N'O''Brien'.
        var tekst = Convert.ToString(wartosc, CultureInfo.InvariantCulture) ?? "";
        return "N'" + tekst.Replace("'", "''") + "'";
    }

    private static void SprawdzNazwe(string nazwa, string parametr)
    {
        if (string.IsNullOrWhiteSpace(nazwa))
            throw new ArgumentException("Brak nazwy obiektu SQL.", parametr);
        foreach (var znak in nazwa)
        {
            // Only letters, digits, underscore and dot are allowed, so schema.table works, while
            // brackets, spaces and quotes are rejected.
            if (!char.IsLetterOrDigit(znak) && znak != '_' && znak != '.')
                throw new ArgumentException("Niedozwolony znak w nazwie obiektu SQL: " + nazwa, parametr);
        }
    }
}
