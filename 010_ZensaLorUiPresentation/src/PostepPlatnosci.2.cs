namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Raport po jednym zapytaniu o zakończoną płatność.
///
/// <para><c>Wynik is null</c> oznacza, że nadal czekamy; <c>Nota</c> może wtedy
/// nieść dodatkowe zdanie dla użytkownika.</para>
/// </summary>
public sealed class PostepPlatnosci
{
    /// <summary>
    /// The constructor is private, so only the two factories create instances. A settled result
    /// never carries a note.
    /// </summary>
    private PostepPlatnosci(WynikPlatnosci? wynik, string? nota)
    {
        Wynik = wynik;
        Nota = nota;
    }

    public WynikPlatnosci? Wynik { get; }

    public string? Nota { get; }

    public static PostepPlatnosci Rozstrzygniety(WynikPlatnosci wynik) => new(wynik, null);

    public static PostepPlatnosci Czekamy(string? nota = null) => new(null, nota);
}
