/*
 * Wraps one employee account for display together with its program accesses and any positions that
 * have no access. The status pill is worked out once in the constructor, while the name, e-mail
 * and action flags read `Konto` on every access. `Stanowiska` joins the positions from accesses
 * with the positions without access, and `StanowiskoNa` searches that joined sequence.
 */
using System;
using System.Collections.Generic;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation.Modele;

/// <summary>
/// Imię, stan i dostępy konta pracowniczego w organizacji.
/// </summary>
public sealed class WierszPracownika
{
    public WierszPracownika(
        KontoPracownicze konto,
        IReadOnlyList<DostepDoProgramu> dostepy,
        IReadOnlyList<StanowiskoPracownika>? stanowiskaBezDostepu = null)
    {
        // A null account throws, but null lists become empty arrays, so the loops below never meet
        // null.
        Konto = konto ?? throw new ArgumentNullException(nameof(konto));
        Dostepy = dostepy ?? Array.Empty<DostepDoProgramu>();
        StanowiskaBezDostepu = stanowiskaBezDostepu ?? Array.Empty<StanowiskoPracownika>();

        // The pill state and label are stored here once, unlike the flags below, which are read
        // from `Konto` each time.
        var (stan, etykieta) = ZdaniaKontPracowniczych.Pastylka(konto);
        StanPastylki = stan;
        EtykietaPastylki = etykieta;
    }

    public KontoPracownicze Konto { get; }

    public int Id => Konto.Id;

    public string Nazwa => Konto.Nazwa;

    /// <summary>Imię do prezentacji. Gdy konto nie ma imienia, została sama nazwa.</summary>
    public string Imie => !string.IsNullOrWhiteSpace(Konto.Imie) ? Konto.Imie!.Trim() : Konto.Nazwa;

    public string? Email => Konto.Email;

    public StanPanelu StanPastylki { get; }

    public string EtykietaPastylki { get; }

    public IReadOnlyList<DostepDoProgramu> Dostepy { get; }

    /// <summary>
    /// Stanowiska pracownika bez przypisanego dostępu do programu.
    /// </summary>
    public IReadOnlyList<StanowiskoPracownika> StanowiskaBezDostepu { get; }

    /// <summary>Stanowiska z dostępów, a po nich stanowiska bez dostępu.</summary>
    public IEnumerable<StanowiskoPracownika> Stanowiska
    {
        get
        {
            // Accesses without a position are skipped rather than yielded as null.
            foreach (var dostep in Dostepy)
                if (dostep.Stanowisko != null)
                    yield return dostep.Stanowisko;
            foreach (var stanowisko in StanowiskaBezDostepu)
                yield return stanowisko;
        }
    }

    public bool Wstrzymany => Konto.DostepWstrzymany;

    /// <summary>Konto nieczynne i niewstrzymane.</summary>
    public bool MoznaPonowicZaproszenie => !Konto.Czynne && !Konto.DostepWstrzymany;

    /// <summary>Zaproszenie wygasło, a dostęp nie jest wstrzymany.</summary>
    public bool PonowienieGlowne => Konto.ZaproszenieWygaslo && !Konto.DostepWstrzymany;

    public bool MoznaPrzywrocic => Konto.DostepWstrzymany;

    public bool MoznaWstrzymac => !Konto.DostepWstrzymany;

    public bool MaDostep(int idLicencji)
    {
        // Matches only on the licence id and stops at the first hit.
        foreach (var dostep in Dostepy)
            if (dostep.IdLicencji == idLicencji)
                return true;
        return false;
    }

    public StanowiskoPracownika? StanowiskoNa(int idLicencji)
    {
        // Positions from accesses come first, so for a shared licence id they win over a position
        // without access.
        foreach (var stanowisko in Stanowiska)
            if (stanowisko.IdLicencji == idLicencji)
                return stanowisko;
        return null;
    }
}
