// Stand-in for the COM interop of the InsERT Subiekt GT "Sfera" type library (a whole host program, not served).
// It holds only the types and members that 006_PriretiaMigrationAssistantSfera calls. The creatable classes
// (GT, Navireo, Dodatki) answer as on a machine without Subiekt GT/Sfera: COMException 0x80040154 "class not
// registered", which the session code reports to the operator. Nothing here talks to a database.
using System;
using System.Runtime.InteropServices;

namespace InsERT
{
    internal static class Rejestracja
    {
        /// <summary>REGDB_E_CLASSNOTREG — what COM answers when the Sfera classes are not installed.</summary>
        internal static COMException Brak(string klasa) =>
            new COMException("Klasa " + klasa + " biblioteki Sfera nie jest zarejestrowana na tym komputerze.", unchecked((int)0x80040154));
    }

    public enum ProduktEnum { gtaProduktSubiekt = 1 }

    public enum AutentykacjaEnum { gtaAutentykacjaWindows = 0, gtaAutentykacjaMieszana = 1 }

    /// <summary>Login object of the GT line.</summary>
    public class GT
    {
        public GT() { throw Rejestracja.Brak(nameof(GT)); }

        public ProduktEnum Produkt { get; set; }
        public string Serwer { get; set; }
        public string Baza { get; set; }
        public string Operator { get; set; }
        public string OperatorHaslo { get; set; }
        public AutentykacjaEnum Autentykacja { get; set; }
        public string Uzytkownik { get; set; }
        public string UzytkownikHaslo { get; set; }

        public Aplikacja Uruchom(int dopasuj, int tryb) => throw Rejestracja.Brak(nameof(GT));
    }

    /// <summary>Helper object (password encryption for the GT login).</summary>
    public class Dodatki
    {
        public Dodatki() { throw Rejestracja.Brak(nameof(Dodatki)); }

        public string Szyfruj(string tekst) => throw Rejestracja.Brak(nameof(Dodatki));
    }

    /// <summary>Application object returned by <see cref="GT.Uruchom"/>.</summary>
    public interface Aplikacja
    {
    }

    public interface Subiekt : Aplikacja
    {
        SuDokumentyManager SuDokumentyManager { get; }
        KontrahenciManager KontrahenciManager { get; }
        TowaryManager TowaryManager { get; }
        FinManager FinManager { get; }
        string PodmiotNazwa { get; }
        string OperatorNazwa { get; }
        string WersjaTekst { get; }
        Okno Okno { get; }
        void Zakoncz();
    }

    public interface Okno
    {
        bool Widoczne { get; set; }
    }

    public interface _Navireo
    {
        SuDokumentyManager SuDokumentyManager { get; }
        KontrahenciManager KontrahenciManager { get; }
        TowaryManager TowaryManager { get; }
        FinManager FinManager { get; }
        string PodmiotNazwa { get; }
        string OperatorNazwa { get; }
        string Wersja { get; }
        void Zakoncz();
    }

    /// <summary>Login object of the Navireo line.</summary>
    public class Navireo : _Navireo
    {
        public Navireo() { throw Rejestracja.Brak(nameof(Navireo)); }

        public SuDokumentyManager SuDokumentyManager => throw Rejestracja.Brak(nameof(Navireo));
        public KontrahenciManager KontrahenciManager => throw Rejestracja.Brak(nameof(Navireo));
        public TowaryManager TowaryManager => throw Rejestracja.Brak(nameof(Navireo));
        public FinManager FinManager => throw Rejestracja.Brak(nameof(Navireo));
        public string PodmiotNazwa => throw Rejestracja.Brak(nameof(Navireo));
        public string OperatorNazwa => throw Rejestracja.Brak(nameof(Navireo));
        public string Wersja => throw Rejestracja.Brak(nameof(Navireo));
        public void Zakoncz() => throw Rejestracja.Brak(nameof(Navireo));

        public void Zaloguj(string serwer, AutentykacjaEnum autentykacjaSerwera, string uzytkownik, string uzytkownikHaslo,
            string baza, string katalogDanych, string konfiguracja, AutentykacjaEnum autentykacjaOperatora,
            string operatorNazwa, string operatorHaslo) => throw Rejestracja.Brak(nameof(Navireo));
    }

    // Business objects: COM properties are VARIANTs, so values are object where the callers convert them.
    public interface SuDokumentyManager
    {
        object Wczytaj(object id);
    }

    public interface SuDokument
    {
        object StatusDokumentu { get; set; }
        void Zapisz();
    }

    public interface KontrahenciManager
    {
        object Wczytaj(object id);
    }

    public interface Kontrahent
    {
        object Symbol { get; }
        object Nazwa { get; }
        object Aktywny { get; set; }
        object FlagaNazwa { get; set; }
        object FlagaKomentarz { get; set; }
        void Zapisz();
    }

    public interface TowaryManager
    {
        object Wczytaj(object id);
    }

    public interface Towar
    {
        object Aktywny { get; set; }
        object FlagaNazwa { get; set; }
        object FlagaKomentarz { get; set; }
        object SprzedazJm { get; set; }
        object ZakupJm { get; set; }
        object SprzedazVatId { get; set; }
        object ZakupVatId { get; set; }
        object IntrastatKodWgCN { get; set; }
        void Zapisz();
    }

    public interface FinManager
    {
        FinDokument WczytajDokument(object id);
        FinDokument DodajSplate(DokFinTypEnum typ);
        FinDokument DodajRozrachunek(DokFinTypEnum typ);
    }

    public interface FinDokument
    {
        DokFinTypEnum Typ { get; }
        string NumerPelny { get; set; }
        object Data { get; set; }
        object TerminPlatnosci { get; set; }
        object WartoscBiezaca { get; }
        object WartoscPoczatkowaWaluta { get; set; }
        string Tytulem { get; set; }
        string Wystawil { get; set; }
        object ObiektPowiazanyId { get; }
        DokFinObiektTypEnum ObiektPowiazanyTyp { get; }
        void ObiektPowiazanyWstaw(DokFinObiektTypEnum typ, object id);
        Rozliczenia Rozliczenia { get; }
        void Zapisz();
        void Zamknij();
        void Usun(bool pytaj);
    }

    public interface Rozliczenia
    {
        void Rozlicz(object dokument, object kwota);
    }

    /// <summary>Finance document kinds the callers tell apart (cash/bank in/out, settlements added by FinManager).</summary>
    public enum DokFinTypEnum
    {
        gtaDokFinKP = 1, gtaDokFinKW, gtaDokFinBP, gtaDokFinBR,
        gtaFinManagerDodajRozrZap, gtaFinManagerDodajRozrWyp, gtaFinManagerDodajRozrDotZap, gtaFinManagerDodajRozrDotWyp,
    }

    /// <summary>Kind of the party linked to a finance document; the callers only test values for membership.</summary>
    public enum DokFinObiektTypEnum { }

    /// <summary>Document status; the callers only test values for membership when naming them.</summary>
    public enum SubiektDokumentStatusEnum { }
}
