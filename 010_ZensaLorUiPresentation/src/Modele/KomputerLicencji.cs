using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation.Modele;

/// <summary>Jedno zajęte miejsce licencji na komputerze.</summary>
public sealed class MiejsceNaKomputerze
{
    /// <summary>
    /// Values are stored as given. The text arguments are not checked for null, and PowodBlokady
    /// may stay null.
    /// </summary>
    public MiejsceNaKomputerze(
        string kto,
        string opis,
        int? idKonta,
        bool moznaZwolnic,
        bool czekaNaPridefen,
        string? powodBlokady = null)
    {
        Kto = kto;
        Opis = opis;
        IdKonta = idKonta;
        MoznaZwolnic = moznaZwolnic;
        CzekaNaPridefen = czekaNaPridefen;
        PowodBlokady = powodBlokady;
    }

    /// <summary>Kto zajmuje miejsce.</summary>
    public string Kto { get; }

    /// <summary>Opis miejsca.</summary>
    public string Opis { get; }

    /// <summary>Identyfikator konta pracowniczego, gdy jest.</summary>
    public int? IdKonta { get; }

    public bool MoznaZwolnic { get; }

    public bool CzekaNaPridefen { get; }

    /// <summary>
    /// Dlaczego nie da się zwolnić tego miejsca; null, gdy nie podano.
    /// </summary>
    public string? PowodBlokady { get; }
}

/// <summary>Komputer z miejscami zajętymi na licencji.</summary>
public sealed class KomputerLicencji
{
    /// <summary>
    /// Miejsca must not be null because MoznaZwolnicKomputer iterates it; an empty list gives
    /// false.
    /// </summary>
    public KomputerLicencji(string nazwa, bool tenKomputer, string opis, IReadOnlyList<MiejsceNaKomputerze> miejsca)
    {
        Nazwa = nazwa;
        TenKomputer = tenKomputer;
        Opis = opis;
        Miejsca = miejsca;
    }

    /// <summary>Nazwa stacji komputerowej.</summary>
    public string Nazwa { get; }

    /// <summary>Czy to bieżący komputer.</summary>
    public bool TenKomputer { get; }

    public string Opis { get; }

    /// <summary>Wszystkie miejsca na tym komputerze.</summary>
    public IReadOnlyList<MiejsceNaKomputerze> Miejsca { get; }

    /// <summary>Bieżący komputer z co najmniej jednym miejscem do zwolnienia.</summary>
    public bool MoznaZwolnicKomputer
    {
        get
        {
            // Seats on another computer are never released from here, whatever their own
            // MoznaZwolnic says.
            if (!TenKomputer)
                return false;
            foreach (var miejsce in Miejsca)
                if (miejsce.MoznaZwolnic)
                    return true;
            return false;
        }
    }
}
