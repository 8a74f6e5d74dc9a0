namespace ZensaLor.Ui.Presentation.Modele;

/// <summary>Stan modułu na licencji, jak podał serwer.</summary>
public enum StanModulu
{
    /// <summary>Moduł działa do swojego terminu.</summary>
    Aktywny,

    /// <summary>Termin modułu minął.</summary>
    Wygasly,

    /// <summary>Moduł jest poza licencją i można go dokupić.</summary>
    DoKupienia
}
