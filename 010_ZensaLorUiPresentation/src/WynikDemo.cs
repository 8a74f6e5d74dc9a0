using System;
using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Wynik uruchomienia wersji demonstracyjnej: klucz, termin ważności, liczba dni,
/// poziom, adres e-mail i funkcje objęte demo.
/// </summary>
public sealed class WynikDemo
{
    /// <summary>
    /// The key is required. A missing e-mail becomes empty and a missing feature list becomes an
    /// empty array, so readers never see null for those.
    /// </summary>
    public WynikDemo(string kluczLicencji, DateTime wazneDo, int dni, string? poziom, string email, IReadOnlyList<string>? funkcje = null)
    {
        KluczLicencji = kluczLicencji ?? throw new ArgumentNullException(nameof(kluczLicencji));
        WazneDo = wazneDo;
        Dni = dni;
        Poziom = poziom;
        Email = email ?? string.Empty;
        Funkcje = funkcje ?? Array.Empty<string>();
    }

    public IReadOnlyList<string> Funkcje { get; }

    public string KluczLicencji { get; }

    public DateTime WazneDo { get; }

    public int Dni { get; }

    public string? Poziom { get; }

    public string Email { get; }
}
