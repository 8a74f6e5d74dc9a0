using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Core.Execution
{
    /// <summary>
    /// Kontekst przebiegu: serwer, baza, operator, katalogi i numer przebiegu oraz potwierdzenie kopii.
    /// </summary>
    public sealed class RunContext
    {
        public RunContext(string idPrzebiegu, string serwer, string baza, string operator_,
            DateTime dataOdniesienia, string katalogPrzebiegu)
        {
            // Run number and run directory are required; server, database and operator may be
            // null.
            IdPrzebiegu = idPrzebiegu ?? throw new ArgumentNullException(nameof(idPrzebiegu));
            Serwer = serwer;
            Baza = baza;
            Operator = operator_;
            DataOdniesienia = dataOdniesienia;
            // The undo directory is derived from this path, so it must not be null.
            KatalogPrzebiegu = katalogPrzebiegu ?? throw new ArgumentNullException(nameof(katalogPrzebiegu));
            // Local start time of the context, set once at construction.
            Rozpoczety = DateTime.Now;
        }

        /// <summary><c>R-rrrr-mm-dd-NNN</c> — numer przebiegu.</summary>
        public string IdPrzebiegu { get; }

        public string Serwer { get; }
        public string Baza { get; }
        public string Operator { get; }

        /// <summary>Data odniesienia przebiegu.</summary>
        public DateTime DataOdniesienia { get; }

        public DateTime Rozpoczety { get; }
        public string KatalogPrzebiegu { get; }
        public string KatalogUndo => Path.Combine(KatalogPrzebiegu, "undo");

        /// <summary>Nazwa uruchomionego profilu (E4.5).</summary>
        public string NazwaProfilu { get; set; }

        /// <summary>Czy kopia bazy została potwierdzona; bez tego zadania piszące nie wykonują się (R6).</summary>
        public bool KopiaPotwierdzona { get; private set; }

        public string PotwierdzonaKopiaOpis { get; private set; }

        /// <summary>
        /// Confirmation only turns on: there is no way to clear KopiaPotwierdzona once set.
        /// </summary>
        public void PotwierdzKopie(string opisKopii)
        {
            // A confirmation without a backup description is rejected, so PotwierdzonaKopiaOpis is
            // never blank when the flag is true.
            if (string.IsNullOrWhiteSpace(opisKopii))
                throw new ArgumentException("Potwierdzenie kopii wymaga opisu pliku kopii.", nameof(opisKopii));

            this.KopiaPotwierdzona = true;
            this.PotwierdzonaKopiaOpis = opisKopii;
        }

        /// <summary>Postać numeru: <c>R-rrrr-mm-dd-NNN</c>.</summary>
        public static string NowyId(DateTime dzien, int numerWDniu)
            => "R-" + dzien.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "-" + numerWDniu.ToString("000", CultureInfo.InvariantCulture);

        public override string ToString() => IdPrzebiegu + " · " + Baza;
    }

    /// <summary>Stan pozycji planu (P7.2.5).</summary>
    public enum PlanItemState { WKolejce, Biezace, DoDecyzji, Gotowe, Blad, Pominiete }

    /// <summary>Pojedyncza pozycja planu — zadanie, jego parametry, stan i komentarz podsumowania (P7.2.5). Bez podanych parametrów pozycja tworzy je z deskryptora.</summary>
    public sealed class PlanItem
    {
        public PlanItem(TaskDescriptor deskryptor, ITaskParameters parametry)
        {
            Deskryptor = deskryptor ?? throw new ArgumentNullException(nameof(deskryptor));
            // Without given parameters a fresh default instance is created from the descriptor's
            // type, so Parametry is never null.
            Parametry = parametry ?? ParameterInspector.Utworz(deskryptor.TypParametrow);
        }

        public TaskDescriptor Deskryptor { get; }
        public ITaskParameters Parametry { get; }

        /// <summary>
        /// New items start queued.
        /// </summary>
        public PlanItemState Stan { get; set; } = PlanItemState.WKolejce;

        /// <summary>Krótki komentarz po tym, co pozycja zrobiła — pisany przez sterownik, nie przez zadanie.</summary>
        public string Podsumowanie { get; set; }

        /// <summary>Parametry tej pozycji w tekście — do podglądu bez wnikania w typ.</summary>
        public string OpisParametrow => ParametersFingerprint.Opis(Parametry);

        /// <summary>Stan w postaci tekstu do komórki tabeli.</summary>
        public string StanTekst => Stan switch
        {
            PlanItemState.Biezace => "bieżące",
            PlanItemState.DoDecyzji => "do decyzji",
            PlanItemState.Gotowe => "gotowe",
            PlanItemState.Blad => "błąd",
            PlanItemState.Pominiete => "pominięte",
            _ => "w kolejce",
        };

        public override string ToString() => Deskryptor.Nazwa + " · " + StanTekst;
    }

    /// <summary>Plan uruchomienia — uporządkowana lista zadań z parametrami i stanami. Plan nie wykonuje niczego sam.</summary>
    public sealed class RunPlan
    {
        /// <summary>
        /// Observable so the view follows inserts, removals and moves made here.
        /// </summary>
        private readonly ObservableCollection<PlanItem> _pozycje = new ObservableCollection<PlanItem>();

        public RunPlan(string nazwa) { Nazwa = nazwa; }

        /// <summary>Nazwa widoczna w podglądzie — domyślnie ta z profilu.</summary>
        public string Nazwa { get; set; }

        /// <summary>Pozycje w kolejności (P7.2.5). Kolekcja nie jest tylko do odczytu: kolejność i skład zmienia dialog.</summary>
        public ObservableCollection<PlanItem> Pozycje => _pozycje;

        /// <summary>Wszystkie pozycje, bez względu na stan — do tabeli.</summary>
        public int Liczba => _pozycje.Count;

        /// <summary>Pozycje w stanie <c>gotowe</c>.</summary>
        public int Wykonanych => _pozycje.Count(p => p.Stan == PlanItemState.Gotowe);

        /// <summary>Postęp planu jako procent ukończonych pozycji — tylko do podglądu. Przy pustym planie 0.</summary>
        public double Procent => Liczba == 0 ? 0 : 100.0 * Wykonanych / Liczba;

        /// <summary>Pierwsza pozycja w stanie bieżącym albo <c>null</c>.</summary>
        public PlanItem Biezace => _pozycje.FirstOrDefault(p => p.Stan == PlanItemState.Biezace);

        /// <summary>Dopisuje pozycję przed pierwszą o większej <see cref="TaskDescriptor.Kolejnosc"/>, a gdy takiej nie ma — na koniec listy (P7.2.5).</summary>
        public PlanItem Dodaj(TaskDescriptor deskryptor, ITaskParameters parametry)
        {
            // Inserts before the first item with a strictly greater Kolejnosc, so equal values
            // keep insertion order. Example: orders 1,3,3,5 plus a new 3 gives 1,3,3,3(new),5.
            var pozycja = new PlanItem(deskryptor, parametry);
            // Default slot is the end, used when no item ranks higher.
            int miejsce = _pozycje.Count;
            for (int i = 0; i < _pozycje.Count; i++)
                if (_pozycje[i].Deskryptor.Kolejnosc > deskryptor.Kolejnosc) { miejsce = i; break; }
            _pozycje.Insert(miejsce, pozycja);
            return pozycja;
        }

        /// <summary>Usuwa pozycję z planu.</summary>
        public void Usun(PlanItem pozycja) { if (pozycja != null) _pozycje.Remove(pozycja); }

        /// <summary>Przesuwa pozycję o podaną liczbę miejsc w górę albo w dół, w granicach listy.</summary>
        public void Przesun(PlanItem pozycja, int oIle)
        {
            // An item that is not in the plan is ignored.
            int i = _pozycje.IndexOf(pozycja);
            if (i < 0) return;
            // The target is clamped to the list, so a large shift stops at the first or last slot
            // instead of failing.
            int nowa = Math.Max(0, Math.Min(_pozycje.Count - 1, i + oIle));
            if (nowa != i) _pozycje.Move(i, nowa);
        }

        /// <summary>Pierwsza pozycja w kolejce albo bieżąca.</summary>
        public PlanItem NastepneDoWykonania()
            => _pozycje.FirstOrDefault(p => p.Stan == PlanItemState.WKolejce || p.Stan == PlanItemState.Biezace);

        /// <summary>Kopia listy pozycji — bezpieczna do iteracji, gdy oryginał się zmienia (<see cref="ObservableCollection{T}"/> nie znosi modyfikacji w trakcie przeglądu).</summary>
        public IReadOnlyList<PlanItem> Snapshot() => _pozycje.ToArray();
    }

    /// <summary>Pozycja profilu uruchomienia — zadanie i jego parametry jako tekst, bez instancji i stanu (P7.2.5).</summary>
    public sealed class RunProfileItem
    {
        /// <summary>
        /// Parameter names are matched ignoring case, as in the other name lookups here.
        /// </summary>
        public RunProfileItem() { Parametry = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }

        public string IdZadania { get; set; }

        /// <summary>Kolejność w profilu — od 1.</summary>
        public int Kolejnosc { get; set; }

        /// <summary>Wartości pól pozycji — nazwa pola → tekst wartości.</summary>
        public Dictionary<string, string> Parametry { get; set; }
    }

    /// <summary>Profil uruchomienia — zapisywalna postać planu. Tworzony przez <see cref="RunProfileMapper.DoProfilu"/>, czytany przez <see cref="RunProfileMapper.DoPlanu"/> (P7.2.5).</summary>
    public sealed class RunProfile
    {
        public string Etap { get; set; } = "I · porządkowanie GT";

        public RunProfile() { this.Pozycje = new List<RunProfileItem>(); this.Zapisany = DateTime.Now; }

        public string Nazwa { get; set; }

        public string Serwer { get; set; }

        public string Baza { get; set; }
        public DateTime Zapisany { get; set; }

        public List<RunProfileItem> Pozycje { get; set; }
    }

    /// <summary>Przekład między planem a profilem.</summary>
    public static class RunProfileMapper
    {
        /// <summary>Z planu i kontekstu przebiegu tworzy profil; parametry pozycji zapisuje jako tekst.</summary>
        public static RunProfile DoProfilu(RunPlan plan, RunContext run)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            // run may be null; the profile then has no server or database.
            var profil = new RunProfile { Nazwa = plan.Nazwa, Serwer = run?.Serwer, Baza = run?.Baza };

            // Profile order is renumbered from 1 in the current list order, not copied from the
            // descriptors' Kolejnosc.
            int kolejnosc = 1;
            // Iterates a snapshot so a dialog editing the plan meanwhile cannot break the loop.
            foreach (var pozycja in plan.Snapshot())
            {
                var wpis = new RunProfileItem { IdZadania = pozycja.Deskryptor.Id, Kolejnosc = kolejnosc++ };
                foreach (var opis in ParameterInspector.Opisz(pozycja.Parametry))
                    wpis.Parametry[opis.Nazwa] = opis.Tekst(pozycja.Parametry);
                profil.Pozycje.Add(wpis);
            }
            return profil;
        }

        /// <summary>Z profilu i katalogu zadań tworzy plan (P7.2.5). Zadania spoza katalogu i wartości, których nie udało się wczytać, trafiają do ostrzeżeń.</summary>
        public static RunPlan DoPlanu(RunProfile profil, ITaskCatalog katalog, out IReadOnlyList<string> ostrzezenia)
        {
            if (profil == null) throw new ArgumentNullException(nameof(profil));
            if (katalog == null) throw new ArgumentNullException(nameof(katalog));

            var uwagi = new List<string>();
            var plan = new RunPlan(profil.Nazwa);

            // Items are added in the profile's stored list order with Pozycje.Add, not Dodaj, so a
            // user-arranged order survives a reload. The Kolejnosc field is not read here.
            foreach (var wpis in profil.Pozycje)
            {
                var deskryptor = katalog.Znajdz(wpis.IdZadania);
                // An unknown task is skipped with a warning rather than failing the whole load.
                if (deskryptor == null)
                    { uwagi.Add("Profil wskazuje nieznane zadanie " + wpis.IdZadania + " — pominięte."); continue; }

                // Starts from defaults, so a field missing from the profile keeps its default
                // value.
                var parametry = ParameterInspector.Utworz(deskryptor.TypParametrow);
                var ojce = ParameterInspector.Opisz(parametry);
                foreach (var opis in ojce)
                {
                    // Read-only fields are never set, even when the profile holds a value for
                    // them.
                    if (!wpis.Parametry.TryGetValue(opis.Nazwa, out string tekst) || opis.TylkoDoOdczytu) continue;
                    // A bad value is reported and the field keeps its default; the item is still
                    // added.
                    try { opis.Ustaw(parametry, ZTekstu(opis, tekst)); }
                    catch (Exception e) { uwagi.Add("Zadanie " + wpis.IdZadania + ", parametr " + opis.Nazwa + ": nie udało się wczytać wartości '" + tekst + "' (" + e.Message + ").");
                }}

                plan.Pozycje.Add(new PlanItem(deskryptor, parametry));
            }

            ostrzezenia = uwagi;
            return plan;
        }

        private static object ZTekstu(ParameterDescriptor opis, string tekst)
        {
            // A null text stays null.
            if (tekst == null) return null;
            // Only "tak" or "true", in any case, give true; any other text, including "1", gives
            // false.
            if (opis.Rodzaj == ParamKind.Przelacznik)
                return string.Equals(tekst, "tak", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(tekst, "true", StringComparison.OrdinalIgnoreCase);

            Type typ = opis.TypWlasciwosci;
            // Array fields are split on commas and trimmed; an empty text gives an empty array,
            // not one empty entry. Example: "a, b" becomes ["a","b"].
            if (typ.IsArray)
                return tekst.Length == 0
                    ? (object)new string[0]
                    : Array.ConvertAll(tekst.Split(','), s => s.Trim());

            // Every other type is returned as the raw text, with conversion left to the setter.
            return tekst;
        }
    }
}
