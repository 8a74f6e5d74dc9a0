/*
 * Static builders of Polish purchase messages that insert program and tier names into fixed
 * sentences; none of them keeps state or checks its arguments.
 */
namespace ZensaLor.Ui.Presentation.Mapowanie
{
    public static class ZdaniaZakupu
    {
        public const string Kontakt = "pomoc@wsparcie.example";

        /// <summary>
        /// C# concatenation turns a null name into an empty piece, so null arguments give a
        /// sentence with gaps rather than an exception; the other builders behave the same way.
        /// </summary>
        public static string NapiszDoNas(string nazwaProgramu, string nazwaPoziomu)
        {
            return "Ten poziom wyceniamy razem z Tobą — zależy od tego, ile firm i dokumentów obsługujesz. " +
                   "Napisz na " + Kontakt + ", że chodzi o " + nazwaProgramu + " " + nazwaPoziomu +
                   ", i odpiszemy z ceną.";
        }

        public static string Wstep(string nazwaProgramu)
        {
            return "Poziomy " + nazwaProgramu + " różnią się limitami i zakresem funkcji. " +
                   "Wybierz ten, który pokrywa Twoją pracę — zawsze można przejść wyżej później.";
        }

        public static string Kupiono(string nazwaProgramu, string nazwaPoziomu)
        {
            return "Gotowe — " + nazwaProgramu + " " + nazwaPoziomu + " jest już na Twoim koncie. " +
                   "Licencja jest na liście, a klucz wysłaliśmy też na Twój adres.";
        }

        /// <summary>
        /// It takes no input yet is a method, not a constant like its counterpart in
        /// ZdaniaStanowiska.
        /// </summary>
        public static string WymagaKonta()
        {
            return "Zakup wymaga zalogowania — licencja musi trafić na Twoje konto Pridefen. " +
                   "Zaloguj się i wróć tutaj; wybrany poziom będzie czekał.";
        }

        public static string BrakPoziomow(string nazwaProgramu)
        {
            return nazwaProgramu + " nie ma poziomów do wyboru — wyceniamy go pod konkretne wdrożenie. " +
                   "Napisz na " + Kontakt + ", opowiemy, jak to wygląda.";
        }
    }
}
