/*
 * Builds the Polish sentences a window shows around signing out: a confirmation question for the
 * account owner, another for an employee account, and a summary assembled from a sign-out result.
 * Both the summary and the completeness check treat a missing result as full success.
 */
using System.Collections.Generic;
using System.Linq;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Zdania okna o wylogowaniu z konta.
/// </summary>
public static class ZdaniaWylogowania
{
    /// <summary>
    /// Pytanie przed wylogowaniem.
    /// </summary>
    public static string PytanieOPotwierdzenie(string? email = null)
    {
        // A null or whitespace email falls back to the generic account phrase, so the question
        // never ends with an empty address.
        var kim = string.IsNullOrWhiteSpace(email) ? "z konta Pridefen" : "z konta " + email;
        return
            "Wylogowanie " + kim + " zdejmie licencję z tego komputera. " +
            "Program przestanie działać do czasu ponownego zalogowania. " +
            "Ten komputer nadal zajmuje stanowisko na licencji - wylogowanie go nie zwalnia.\n\n" +
            "Wylogować?";
    }

    /// <summary>
    /// Pytanie przed wylogowaniem konta pracownika - stanowisko zostaje na komputerze.
    /// </summary>
    public static string PytanieOPotwierdzeniePracownika(string? email = null)
    {
        var kim = string.IsNullOrWhiteSpace(email) ? "z konta pracownika" : "z konta " + email;
        return
            "Wylogowanie " + kim + " zamknie Twoją sesję na tym komputerze. " +
            "Stanowisko zostaje przy Tobie - po ponownym zalogowaniu nie trzeba aktywować programu od nowa.\n\n" +
            "Wylogować?";
    }

    /// <summary>Podsumowanie wyniku wylogowania.</summary>
    public static string Podsumowanie(WynikWylogowania? wynik)
    {
        if (wynik == null) return "Wylogowano z konta Pridefen. Licencja została zdjęta z tego komputera.";

        var zdania = new List<string>()
        {
            wynik.LicencjaZdjeta
                ? "Wylogowano z konta Pridefen. Licencja została zdjęta z tego komputera."
                : "Wylogowano z konta Pridefen, ale licencji nie udało się zdjąć ze składu."
        };

        // Zero or a negative count adds nothing; a count of 3 adds "Rozliczono zaległe zużycie: 3
        // szt."
        if (wynik.ZaleglosciWyslane > 0)
            zdania.Add("Rozliczono zaległe zużycie: " + wynik.ZaleglosciWyslane + " szt.");

        foreach (var zastrzezenie in wynik.Zastrzezenia)
        {
            // Each reservation gets a capital first letter and a full stop, so "brak sieci"
            // becomes "Brak sieci."
            zdania.Add(ZWielkiej(zastrzezenie) + ".");
        }
        return string.Join(" ", zdania);
    }

    /// <summary>
    /// Czy wylogowanie przeszło w całości; brak wyniku liczy się jako tak.
    /// </summary>
    public static bool PoszloWCalosci(WynikWylogowania? wynik) =>
        wynik == null || wynik.WCalosci;

    /// <summary>
    /// Zdanie z wielkiej litery.
    /// </summary>
    private static string ZWielkiej(string zdanie)
    {
        if (string.IsNullOrWhiteSpace(zdanie)) return zdanie;
        // Blank input has already returned above, so reading the first character cannot fail on an
        // empty string.
        return char.ToUpperInvariant(zdanie[0]) + new string(zdanie.Skip(1).ToArray());
    }
}
