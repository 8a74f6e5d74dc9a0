namespace ZensaLor.Ui.Presentation;

/// <summary>Pierwszy wyświetlany ekran panelu.</summary>
public enum EkranStartowy
{
    /// <summary>Licencja tego programu.</summary>
    WlasnaLicencja,

    /// <summary>Pulpit konta.</summary>
    Pulpit,

    /// <summary>Karta logowania.</summary>
    Logowanie
}
