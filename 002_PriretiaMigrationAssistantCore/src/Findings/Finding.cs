using System;
using System.Collections.Generic;

namespace Priretia.MigrationAssistant.Core.Findings
{
    /// <summary>
    /// Pojedynczy element wyniku analizy — jeden wiersz w oknie wyników.
    /// <para>
    /// Są dwie równoległe warstwy danych: pola strukturalne oraz <see cref="Kolumny"/>.
    /// </para>
    /// </summary>
    public sealed class Finding
    {
        /// <summary>Nazwa kolumny z definicji ("Pozostaje"). Stała w jednym miejscu,
        /// bo kod zadania ją czyta i obie strony muszą się zgodzić co do brzmienia.</summary>
        public const string KolumnaZostaje = "Pozostaje";

        /// <summary>
        /// Starts as true, so every new element counts as approved unless it is excluded.
        /// </summary>
        private bool _zatwierdzone = true;

        /// <summary>Inicjalizuje słownik kolumn.</summary>
        public Finding()
        {
            // Column lookups ignore case, so "kwota" and "Kwota" refer to the same cell.
            Kolumny = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Klucz w bazie źródłowej lub techniczny ID.</summary>
        public string Klucz { get; set; }

        /// <summary>Opis dla operatora.</summary>
        public string Etykieta { get; set; }

        /// <summary>Waga (informacyjna / ostrzeżenie / wykluczony).</summary>
        public Severity Waga { get; set; }

        /// <summary>Akcja przewidziana dla elementu.</summary>
        public string Akcja { get; set; }

        /// <summary>Dodatkowy opis stanu.</summary>
        public string Ocena { get; set; }

        /// <summary>Grupa elementu w oknie wyników.</summary>
        public string Grupa { get; set; }

        /// <summary>Dowolne kolumny wyniku — rozszerza okno wyników o kolumny wtyczki.</summary>
        public IDictionary<string, object> Kolumny { get; }

        /// <summary>True, gdy operator zatwierdził element. Element wykluczony nigdy
        /// nie jest zatwierdzony.</summary>
        public bool Zatwierdzone
        {
            // The getter checks the weight again, so raising the weight to Wykluczony after
            // approval still reads as not approved.
            get { return _zatwierdzone && Waga != Severity.Wykluczony; }
            // Assigning true to an excluded element stores false, so lowering the weight later
            // does not bring the approval back.
            set { _zatwierdzone = value && Waga != Severity.Wykluczony; }
        }

        /// <summary>True, gdy element ma wagę wykluczony.</summary>
        public bool Wykluczony => Waga == Severity.Wykluczony;

        /// <summary>Element informacyjny, domyślnie zatwierdzony.</summary>
        public static Finding Czysty(string klucz, string etykieta, string akcja, string ocena = null)
            => new Finding
            {
                Klucz = klucz,
                Etykieta = etykieta,
                Akcja = akcja,
                Waga = Severity.Czysty,
                Ocena = string.IsNullOrWhiteSpace(ocena) ? "czysty" : ocena,
            };

        /// <summary>Element ostrzegawczy, startujący jako NIEzatwierdzony.</summary>
        public static Finding Ostrzezenie(string klucz, string etykieta, string akcja, string ocena)
            => new Finding
            {
                Klucz = klucz,
                Etykieta = etykieta,
                Akcja = akcja,
                Waga = Severity.Ostrzezenie,
                Ocena = ocena,
                Zatwierdzone = false,
            };

        /// <summary>Element wykluczony — pokazany operatorowi, ale nie do zatwierdzenia.</summary>
        public static Finding Wykluczenie(string klucz, string etykieta, string ocena)
            => new Finding
            {
                Klucz = klucz,
                Etykieta = etykieta,
                Akcja = "wykluczone",
                Waga = Severity.Wykluczony,
                Ocena = ocena,
            };

        /// <summary>Dokłada kolumnę pomocniczą i zwraca element (do łańcucha buildera).</summary>
        public Finding Z(string kolumna, object wartosc)
        {
            // The indexer overwrites an existing column, so calling it twice keeps the last value.
            Kolumny[kolumna] = wartosc;
            return this;
        }

        /// <summary>Wartość kolumny jako <typeparamref name="T"/>; brak lub null daje wartość domyślną.</summary>
        public T Wartosc<T>(string kolumna)
        {
            if (!Kolumny.TryGetValue(kolumna, out object wartosc) || wartosc == null)
            {
                // A missing column and a null value both give default(T), for example 0 for int,
                // so they cannot be told apart from a real zero.
                return default;
            }
            if (wartosc is T tak)
            {
                return tak;
            }
            // Other types go through Convert.ChangeType, which throws when no conversion exists,
            // for example a non-numeric string read as int.
            return (T)Convert.ChangeType(wartosc, typeof(T));
        }

        /// <summary>Klucz rozwiązany jako int. Wyjątek z treścią po polsku,
        /// gdy klucz nie jest liczbą.</summary>
        public int KluczInt
        {
            get
            {
                // TryParse uses the current culture; a null or non-numeric key goes to the
                // exception below.
                if (int.TryParse(Klucz, out int gid))
                {
                    return gid;
                }
                throw new InvalidOperationException(
                    "Klucz findingu '" + Klucz + "' nie jest liczbą — zadanie oczekiwało identyfikatora GT.");
            }
        }

        /// <inheritdoc />
        public override string ToString() => Klucz + " " + Etykieta;
    }
}
