/*
 * Holds an immutable confirmation prompt for an account action: title, button text, a flag for
 * actions that cannot be undone, and optional body parts. CalaTresc flattens every present part
 * into one space-separated string.
 */
using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Pytanie o potwierdzenie czynności na koncie: tytuł, napis przycisku, informacja, czy czynność jest
    /// nieodwracalna, oraz treść złożona z osoby, akapitów, punktów i uwagi.
    /// </summary>
    public sealed class PytanieKonta
    {
        public PytanieKonta(string tytul, string napisPotwierdzenia, bool niszczace,
            string osoba = null, IReadOnlyList<string> akapity = null, IReadOnlyList<string> punkty = null,
            string uwaga = null, RodzajUwagi rodzajUwagi = RodzajUwagi.Zwykla)
        {
            Tytul = tytul;
            NapisPotwierdzenia = napisPotwierdzenia;
            Niszczace = niszczace;
            Osoba = osoba;
            // Null lists become empty arrays, so Elementy iterates them without null checks and
            // callers always get a list.
            Akapity = akapity ?? new string[] { };
            Punkty = punkty ?? new string[] { };
            Uwaga = uwaga;
            RodzajUwagi = rodzajUwagi;
        }

        public string Tytul { get; }
        public string NapisPotwierdzenia { get; }
        public bool Niszczace { get; }
        public string Osoba { get; }
        public IReadOnlyList<string> Akapity { get; }
        public IReadOnlyList<string> Punkty { get; }
        public string Uwaga { get; }
        public RodzajUwagi RodzajUwagi { get; }

        /// <summary>Cała treść pytania w jednym ciągu.</summary>
        public string CalaTresc => string.Join(" ", Elementy());

        private System.Collections.Generic.IEnumerable<string> Elementy()
        {
            // Parts come in a fixed order: title, person, paragraphs, points, note. A null Osoba
            // or Uwaga is skipped, while Tytul is always yielded.
            yield return Tytul;
            if (Osoba != null) yield return Osoba;
            foreach (var a in Akapity) yield return a;
            foreach (var p in Punkty) yield return p;
            if (Uwaga != null) yield return Uwaga;
        }
    }
}
