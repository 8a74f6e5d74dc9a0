namespace ZensaLor.Ui.Presentation.Mapowanie;

/// <summary>
/// Zdania okna zakupu licencji. Po polsku, bez słów technicznych, i od razu mówi co dalej. Poziom
/// bez ceny nie udaje, że da się go kupić - okno prowadzi użytkownika do nas.
/// </summary>
public static class ZdaniaZakupu
{
    /// <summary>Kontakt, gdy poziom nie ma ceny w katalogu.</summary>
    public const string Kontakt = "pomoc@wsparcie.example";

    /// <summary>Odpowiedź dla poziomu bez ceny, z nazwą programu i poziomu.</summary>
    public static string NapiszDoNas(string nazwaProgramu, string nazwaPoziomu)
        => "Ten poziom wyceniamy razem z Tobą - zależy od tego, ile firm i dokumentów "
           + "obsługujesz. Napisz na pomoc@wsparcie.example, że chodzi o " + nazwaProgramu
           + " " + nazwaPoziomu + ", i odpiszemy z ceną.";

    /// <summary>Pod nagłówkiem listy poziomów.</summary>
    public static string Wstep(string nazwaProgramu)
        => "Poziomy " + nazwaProgramu + " różnią się limitami i zakresem funkcji. Wybierz ten, "
           + "który pokrywa Twoją pracę - zawsze można przejść wyżej później.";

    /// <summary>Zdanie na sukcesie płatności.</summary>
    public static string Kupiono(string nazwaProgramu, string nazwaPoziomu)
        => "Gotowe - " + nazwaProgramu + " " + nazwaPoziomu + " jest już na Twoim koncie. Licencja jest "
           + "na liście, a klucz wysłaliśmy też na Twój adres.";

    /// <summary>Zdanie, gdy użytkownik nie jest zalogowany.</summary>
    public static string WymagaKonta()
        => "Zakup wymaga zalogowania - licencja musi trafić na Twoje konto Pridefen. Zaloguj się i "
           + "wróć tutaj; wybrany poziom będzie czekał.";

    /// <summary>Zdanie, gdy program nie ma poziomów do samodzielnego zakupu - okno nie udaje, że można kupić.</summary>
    public static string BrakPoziomow(string nazwaProgramu)
        => nazwaProgramu + " nie ma poziomów do wyboru - wyceniamy go pod konkretne wdrożenie. "
           + "Napisz na pomoc@wsparcie.example, opowiemy, jak to wygląda.";
}
