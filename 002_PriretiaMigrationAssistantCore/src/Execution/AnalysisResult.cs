using System;
using System.Collections.Generic;
using System.Linq;
using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.Core.Execution
{
    /// <summary>Wynik analizy — kandydaci do naprawy wraz z ustawieniami widoku.</summary>
    public sealed class AnalysisResult
    {
        /// <summary>Kolumny ukryte w widoku; dane wierszy ich nie tracą.</summary>
        public IReadOnlyList<string> KolumnyUkryte { get; set; } = new string[0];
        /// <summary>Kafel oceny jakości w podsumowaniu — wyłączany, gdy wynik ma swoje liczby (Etap II, P3.7).</summary>
        public bool PokazOcene { get; set; } = true;
        /// <summary>Kafel „ostrzeżeń” w podsumowaniu — wyłączany przez sterownik, gdy zbędny (Etap II).</summary>
        public bool PokazKafelOstrzezen { get; set; } = true;

        /// <summary>Miary zadania w kolejności przygotowanej w zadaniu — tylko dane do pokazu. Puste, gdy zadanie ich nie przygotowało.</summary>
        public IReadOnlyList<MiaraAnalizy> Miary { get; set; } = new MiaraAnalizy[0];

        /// <summary>
        /// The constructor is private, so a result is built only through Of or Pusta; a null list
        /// becomes an empty one, so Findings is never null.
        /// </summary>
        private AnalysisResult(IReadOnlyList<Finding> findings)
        {
            this.Findings = findings ?? new Finding[0];
            // Local time, not UTC, matching the other timestamps in this module.
            this.Wygenerowano = DateTime.Now;
        }

        public IReadOnlyList<Finding> Findings { get; }

        /// <summary>Chwila złożenia wyniku.</summary>
        public DateTime Wygenerowano { get; private set; }

        /// <summary>Identyfikator zadania, które dało wynik.</summary>
        public string IdZadania { get; internal set; }

        /// <summary>Odcisk parametrów, dla których liczono wynik — <see cref="ParametersFingerprint.Policz"/>.</summary>
        public string OdciskParametrow { get; internal set; }

        /// <summary>Czas trwania analizy.</summary>
        public TimeSpan CzasTrwania { get; internal set; }

        /// <summary>Ile rekordów kwalifikacja wzięła do pracy — do oceny jakości (P3.7d). Ustawia sterownik; zadanie robiące własny pobór zostawia 0, kafel oceny jest wtedy schowany.</summary>
        public int PrzeskanowanoRekordow { get; set; }

        /// <summary>Wyjaśnienie w tekście, gdy w ogóle nie ma wierszy (np. brak łączności).</summary>
        public string Komunikat { get; set; }

        /// <summary>Kolumna w
        /// <see cref="Finding.Kolumny"/>, po której widok grupuje wiersze (Etap II, P3.6). Puste — płaska lista.</summary>
        public string KolumnaGrupujaca { get; set; }

        /// <summary>Gdy <c>true</c> — w grupie <see cref="KolumnaGrupujaca"/> do zatwierdzenia jest jeden wiersz (wybór alternatywny).</summary>
        public bool WyborJednegoWGrupie { get; set; }

        /// <summary>
        /// The counts below are recomputed from Findings on every read; Zatwierdzone can change per
        /// row after the result is built.
        /// </summary>
        public int Kandydatow => Findings.Count;

        public int Zatwierdzonych => Findings.Count(f => f.Zatwierdzone);

        public int ZOstrzezeniem => Findings.Count(f => f.Waga == Severity.Ostrzezenie);

        public int Wykluczonych => Findings.Count(f => f.Waga == Severity.Wykluczony);

        public bool Pusty => Findings.Count == 0;

        /// <summary>Kolumny w kolejności pojawiania się — do nagłówków widoku. Kolumny ukryte (<see cref="KolumnyUkryte"/>) — z pominięciem.</summary>
        public IReadOnlyList<string> Kolumny
        {
            get
            {
                // The hidden-column set doubles as the "already seen" set: a name is added to the
                // order only the first time it appears and only if it is not hidden. Comparison
                // ignores case, so "Nip" and "NIP" count as one column.
                var kolejnosc = new List<string>();
                var ukryte = new HashSet<string>(KolumnyUkryte ?? new string[0], StringComparer.OrdinalIgnoreCase);
                foreach (var finding in Findings)
                    foreach (var nazwa in finding.Kolumny.Keys)
                        if (ukryte.Add(nazwa))
                            kolejnosc.Add(nazwa);
                // A new list is built on every read; callers that read it often should keep the
                // result.
                return kolejnosc;
            }
        }

        /// <summary>Wiersze zatwierdzone do naprawy — podzbiór <see cref="Findings"/>.</summary>
        public IReadOnlyList<Finding> Zatwierdzone =>
            Findings.Where(f => f.Zatwierdzone).ToArray();

        /// <summary>Składa wynik z wierszy.</summary>
        public static AnalysisResult Of(IEnumerable<Finding> findings) =>
            new AnalysisResult((findings ?? Enumerable.Empty<Finding>()).ToArray());

        /// <summary>Jak wyżej, z liczbą przejrzanych rekordów — do oceny jakości (P3.7d).</summary>
        public static AnalysisResult Of(IEnumerable<Finding> findings, int przeskanowano)
        {
            // Reuses the one-argument overload so the null handling stays in one place.
            var wynik = Of(findings);
            wynik.PrzeskanowanoRekordow = przeskanowano;
            return wynik;
        }

        /// <summary>Wynik pusty — z komunikatem, gdy podany (np. „brak łączności z bazą").</summary>
        public static AnalysisResult Pusta(string komunikat = null) =>
            new AnalysisResult(new Finding[0]) { Komunikat = komunikat };

        /// <summary>Dołącza komunikat do wyniku (pusta analiza z wyjaśnieniem).</summary>
        public AnalysisResult ZKomunikatem(string komunikat)
        {
            // Mutates and returns this instance rather than a copy, so the call can be chained
            // after Of or Pusta.
            this.Komunikat = komunikat;
            return this;
        }
    }
}
