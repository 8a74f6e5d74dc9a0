using System;
using System.Collections.Generic;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Wynik czynności panelu na koncie firmy: czy się udała, zdanie dla użytkownika i kod odmowy.
/// </summary>
public sealed class WynikOperacjiPanelu
{
    /// <summary>Kod serwera, gdy zwolnienie stanowiska wymaga wskazania osoby.</summary>
    public const string KodWyboruOsoby = "SEAT_CHOICE_REQUIRED";

    private WynikOperacjiPanelu(bool udalo, string? zdanie, string? kod, int? limit, IReadOnlyList<int>? wyborOsob)
    {
        Udalo = udalo;
        Zdanie = zdanie;
        Kod = kod;
        Limit = limit;
        WyborOsob = wyborOsob ?? Array.Empty<int>();
    }

    public bool Udalo { get; }

    /// <summary>Zdanie dla użytkownika; może być puste.</summary>
    public string? Zdanie { get; }

    /// <summary>Kod odmowy z serwera; null przy powodzeniu.</summary>
    public string? Kod { get; }

    /// <summary>Limit podany przez serwer przy odmowie.</summary>
    public int? Limit { get; }

    /// <summary>Konta pracowników, spośród których trzeba wskazać osobę.</summary>
    public IReadOnlyList<int> WyborOsob { get; }

    /// <summary>Czy serwer czeka na wskazanie, czyje stanowisko zwolnić.</summary>
    public bool WymagaWyboruOsoby => !Udalo && Kod == KodWyboruOsoby && WyborOsob.Count > 0;

    public static WynikOperacjiPanelu Powodzenie(string? zdanie = null) => new(true, zdanie, null, null, null);

    public static WynikOperacjiPanelu Odmowa(string? zdanie, string? kod = null) => new(false, zdanie, kod, null, null);

    /// <summary>Wynik czynności na koncie przełożony na wynik panelu.</summary>
    public static WynikOperacjiPanelu Z(WynikOperacjiKonta wynik)
    {
        if (wynik == null) throw new ArgumentNullException(nameof(wynik));
        return new(wynik.Udalo, wynik.Komunikat, wynik.KodBledu, wynik.Limit, wynik.IdKontPracownikow);
    }
}
