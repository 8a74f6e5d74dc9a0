namespace ZensaLor.Walidacja;

/// <summary>Werdykt kontroli telefonu.</summary>
public enum WerdyktTelefonu
{
    /// <summary>
    /// Only WPorzadku passes the phone check; the others name the reason it failed.
    /// </summary>
    WPorzadku,
    Puste,
    ZaKrotki,
    ZaDlugi,
    /// <summary>Długość niewłaściwa dla kraju.</summary>
    ZlaDlugoscDlaKraju,
    /// <summary>Numer wygląda na wypełniacz.</summary>
    Wypelniacz
}
