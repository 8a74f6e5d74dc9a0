namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Stan dostępu do funkcji z licencji.</summary>
public enum StanDostepuDoFunkcji
{
    /// <summary>
    /// Only Dozwolony grants access; BrakLacznosci means access could not be checked.
    /// </summary>
    Dozwolony,
    LimitWyczerpany,
    FunkcjaNieobjetaLicencja,
    FunkcjaWylaczona,
    LicencjaNiewazna,
    NieUstalono,
    BrakLacznosci,
    FunkcjaWygasla
}
