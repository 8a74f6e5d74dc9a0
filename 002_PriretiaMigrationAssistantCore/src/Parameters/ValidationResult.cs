using System;
using System.Collections.Generic;
using System.Linq;

namespace Priretia.MigrationAssistant.Core.Parameters
{
    /// <summary>
    /// Wynik walidacji wartości parametrów. Wiele zdań naraz — operator poprawia formularz
    /// raz, a nie w trybie pojedynczych uwag.
    /// </summary>
    public sealed class ValidationResult
    {
        /// <summary>
        /// One shared empty array, so Ok and an empty Wiele call allocate nothing.
        /// </summary>
        private static readonly string[] Puste = new string[0];

        /// <summary>Wynik udany.</summary>
        public static ValidationResult Ok { get; } = new ValidationResult(Puste);

        private ValidationResult(IReadOnlyList<string> bledy)
        {
            // Instances are only built through the factories, so Bledy is never null and, outside
            // Ok, never empty.
            Bledy = bledy;
        }

        /// <summary>Komunikaty błędów po polsku prostym.</summary>
        public IReadOnlyList<string> Bledy { get; }

        /// <summary>True, gdy nie ma żadnego komunikatu.</summary>
        public bool Poprawne
        {
            get { return Bledy.Count == 0; }
        }

        /// <summary>Komunikaty połączone do wyświetlenia jednym oknem.</summary>
        public string Komunikat
        {
            get { return string.Join(Environment.NewLine, Bledy); }
        }

        /// <summary>Pojedynczy komunikat błędu.</summary>
        public static ValidationResult Blad(string komunikat)
        {
            if (string.IsNullOrWhiteSpace(komunikat))
            {
                // An empty message would produce a failed result that shows the operator nothing,
                // so it is refused here.
                throw new ArgumentException("Komunikat błędu nie może być pusty.", "komunikat");
            }
            return new ValidationResult(new[] { komunikat });
        }

        /// <summary>Kilka komunikatów naraz; puste pozycje są pomijane.</summary>
        public static ValidationResult Wiele(params string[] komunikaty)
        {
            // A null array is treated as empty, and blank messages are dropped before checking
            // whether anything is left.
            string[] czyste = (komunikaty ?? Puste).Where(k => !string.IsNullOrWhiteSpace(k)).ToArray();
            // When nothing remains, the shared Ok instance is returned, so Poprawne stays true.
            return czyste.Length == 0 ? Ok : new ValidationResult(czyste);
        }

        /// <summary>Łączy dwa wyniki w jeden listę błędów.</summary>
        public ValidationResult Oraz(ValidationResult inny)
        {
            // A correct or null argument adds nothing, so the current instance is returned
            // unchanged without a new allocation.
            if (inny == null || inny.Poprawne)
            {
                return this;
            }
            if (Poprawne)
            {
                return inny;
            }
            // This instance's errors come first, then the other's; duplicates are kept.
            return new ValidationResult(Bledy.Concat(inny.Bledy).ToArray());
        }

        /// <inheritdoc />
        public override string ToString() => Poprawne ? "OK" : Komunikat;
    }
}
