using System;
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.Core.Execution
{
    /// <summary>Los pojedynczego wiersza po zapisie: zmieniony / pominięty / błędny. Symulowany — bieg w trybie symulacji: wiersz ujęty w raporcie, zapis nie wykonany.</summary>
    public enum LosRekordu { Zmieniony, Pominiety, Bledny, Symulowany }

    /// <summary>
    /// One row's outcome; Powod is null for changed rows and "symulacja" for simulated ones.
    /// </summary>
    public sealed class WynikRekordu
    {
        public WynikRekordu(Finding finding, LosRekordu los, string powod)
        {
            this.Finding = finding;
            this.Los = los;
            this.Powod = powod;
        }

        public Finding Finding { get; }
        public LosRekordu Los { get; }

        /// <summary>Dlaczego pominięty / błąd tekstem (dla użytkownika w podsumowaniu).</summary>
        public string Powod { get; }
    }

    /// <summary>Wynik wykonania zadania — do raportu.</summary>
    public sealed class ExecutionResult
    {
        /// <summary>
        /// Rows are only appended, in the order the write visited them; each add also bumps the
        /// matching counter, so the counters always sum to Licznik.
        /// </summary>
        private readonly List<WynikRekordu> _rekordy = new List<WynikRekordu>();

        public IReadOnlyList<WynikRekordu> Rekordy => _rekordy;

        /// <summary>
        /// Counters have private setters and change only through Zmieniono, Symulowano, Pominieto
        /// and Blad.
        /// </summary>
        public int Zmienionych { get; private set; }
        public int Pominietych { get; private set; }
        public int Blednych { get; private set; }

        /// <summary>Wiersze odłożone na tryb symulacji — nie zmienione, tylko ujęte w raporcie.</summary>
        public int Symulowanych { get; private set; }

        /// <summary>Wiersze, które zapis dotknął albo — w symulacji — dotknąłby: <see cref="Zmienionych"/> po zwykłym biegu, <see cref="Symulowanych"/> przy symulacji.</summary>
        public int DoZmiany => Symulowanych > 0 ? Symulowanych : Zmienionych;

        /// <summary>Ile rekordów zapis w ogóle przeszedł (zmienione + pominięte + błędne + symulowane).</summary>
        public int Licznik => _rekordy.Count;

        /// <summary>Ile trwał zapis.</summary>
        public TimeSpan CzasTrwania { get; internal set; }
        public string SciezkaUndo { get; internal set; }
        public bool Przerwane { get; internal set; }

        /// <summary>Bieg nie zapisuje (<see cref="ITaskContext.SymulacjaTylko"/>). Jawnie, żeby podsumowanie nie mówiło „zmieniono” tam, gdzie nie zmieniono nic.</summary>
        public bool Symulacja { get; internal set; }

        public void Zmieniono(Finding finding)
        {
            this._rekordy.Add(new WynikRekordu(finding, LosRekordu.Zmieniony, null));
            this.Zmienionych++;
        }

        public void Symulowano(Finding finding)
        {
            this._rekordy.Add(new WynikRekordu(finding, LosRekordu.Symulowany, "symulacja"));
            this.Symulowanych++;
        }

        public void Pominieto(Finding finding, string powod)
        {
            this._rekordy.Add(new WynikRekordu(finding, LosRekordu.Pominiety, powod));
            this.Pominietych++;
        }

        public void Blad(Finding finding, string komunikat)
        {
            this._rekordy.Add(new WynikRekordu(finding, LosRekordu.Bledny, komunikat));
            this.Blednych++;
        }

        /// <summary>Krótkie podsumowanie do raportu końcowego.</summary>
        public string Podsumowanie
        {
            get
            {
                // The simulated wording is chosen when the flag is set or when any row was
                // simulated, so a simulation with zero rows still reads "0 do zmiany (symulacja)".
                // Example: 3 simulated, 1 skipped gives "3 do zmiany (symulacja), 1 pominiętych".
                string glowna = Symulacja || Symulowanych > 0
                    ? Symulowanych + " do zmiany (symulacja)"
                    : Zmienionych + " zmienionych";
                string suma = glowna;
                // Skipped and failed parts appear only when non-zero, so a clean run yields just
                // the main part.
                if (Pominietych > 0) suma += ", " + Pominietych + " pominiętych";
                if (Blednych > 0) suma += ", " + Blednych + " błędnych";
                return suma;
            }
        }

        public override string ToString() => Podsumowanie;
    }
}
