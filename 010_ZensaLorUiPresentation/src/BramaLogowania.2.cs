namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Brama okna licencyjnego (wyodrębniona, żeby dało się ją unit-testować bez
/// uruchamiania UI).
///
/// <para>Okno licencyjne nie startuje, póki host jest w trakcie sesji logowania,
/// w której nikt się jeszcze nie zalogował. Sprawdzenie jest wyłącznie lokalne,
/// bez sieci.</para>
/// </summary>
public static class BramaLogowania
{
    /// <summary>
    /// Okno ma zniknąć, gdy host jest w sesji <b>i jeszcze nikt się w niej nie
    /// zalogował</b>.
    /// </summary>
    public static bool Zamknieta(bool hostPodalSesje, bool ktosZalogowany)
        => hostPodalSesje && !ktosZalogowany;
}
