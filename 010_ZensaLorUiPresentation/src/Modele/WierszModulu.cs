namespace ZensaLor.Ui.Presentation.Modele;

/// <summary>
/// Jeden gotowy wiersz listy modułów – teksty i stany do pokazania w kontrolce.
/// </summary>
public sealed class WierszModulu
{
    internal WierszModulu(ModulDoKupienia modul)
    {
        Modul = modul;
    }

    public ModulDoKupienia Modul { get; }

    /// <summary>Okres wybrany w przełączniku; null, gdy moduł go nie ma.</summary>
    public OkresModulu? Okres { get; internal set; }

    public string Cena { get; internal set; } = string.Empty;

    public StanPanelu StanPastylki { get; internal set; }
    public string TekstPastylki { get; internal set; } = string.Empty;

    public string ZdanieTerminu { get; internal set; } = string.Empty;

    public string NapisPrzycisku { get; internal set; } = string.Empty;
    public bool PrzyciskAktywny { get; internal set; }
    public string Podpowiedz { get; internal set; } = string.Empty;
}
