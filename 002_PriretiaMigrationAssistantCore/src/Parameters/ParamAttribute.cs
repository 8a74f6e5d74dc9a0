using System;

namespace Priretia.MigrationAssistant.Core.Parameters
{
    /// <summary>
    /// Adnotuje właściwość parametru zadania na dwa sposoby naraz: żeby aplikacja wiedziała, jak ją
    /// narysować, i żeby ktoś patrzący na zadanie sam zobaczył, z czego da się zrobić regułę.
    /// </summary>
    /// <remarks>
    /// Etykieta i podpowiedź są dokumentacją zadania, nie tylko podpisem w polu.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ParamAttribute : Attribute
    {
        public ParamAttribute(string etykieta)
        {
            Etykieta = etykieta;
        }

        public string Etykieta { get; }

        /// <summary>Krótka podpowiedź pod polem, widoczna zawsze — nie tylko po najechaniu.</summary>
        public string Podpowiedz { get; set; }

        /// <summary>
        /// Nazwa słownika (np. "Metody wyceny magazynu"), którego pozycje można wybrać jednym klikiem.
        /// </summary>
        public string Slownik { get; set; }

        /// <summary>Zaznaczenie wielu pozycji zamiast jednej.</summary>
        public bool Wielokrotny { get; set; }

        /// <summary>Dolna granica dla liczb, np. 0 dla limitu wierszy. Brak = bez ograniczenia.</summary>
        public double Min { get; set; } = double.NaN;

        /// <summary>Górna granica dla liczb. Brak = bez ograniczenia.</summary>
        public double Max { get; set; } = double.NaN;

        /// <summary>
        /// NaN marks an unset bound, because attribute arguments cannot be nullable.
        /// </summary>
        public bool MaMin => !double.IsNaN(Min);
        public bool MaMax => !double.IsNaN(Max);

        /// <summary>Kolejność pól w formularzu — żeby najważniejsze (cel, granica) były na górze.</summary>
        public int Kolejnosc { get; set; } = 100;

        /// <summary>Wartość pole tylko pokazuje, nie przyjmuje — np. nazwa bazy, na której zadanie stoi, żeby widzieć kontekst przy zmianie na zapis.</summary>
        public bool TylkoDoOdczytu { get; set; }

        /// <summary>
        /// Nazwa właściwości parametru, od której zależy widoczność TEGO parametru. null = zawsze widoczny.
        /// Może być dodatkowo ograniczony wartościami <see cref="WidocznyGdyWartosc"/>.
        /// </summary>
        public string WidocznyGdy { get; set; }

        /// <summary>
        /// Wartości, przy których parametr <see cref="WidocznyGdy"/> ma być widoczny, rozdzielone |.
        /// Brak = widoczny gdy bool = true albo wskazany nie jest na wartości domyślnej.
        /// </summary>
        public string WidocznyGdyWartosc { get; set; }

        /// <summary>
        /// Parametr ma sens tylko gdy aplikacja trwale otworzyła sferę — dostęp do SQL-a mu nie wystarczy.
        /// </summary>
        public bool WymagaSfery { get; set; }
    }
}
