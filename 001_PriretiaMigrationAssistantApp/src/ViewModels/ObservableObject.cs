using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>
    /// Bazowa implementacja <see cref="INotifyPropertyChanged"/> dla ViewModeli.
    /// Dostarcza wygodną metodę <see cref="Ustaw"/>, która porównuje wartość
    /// i automatycznie powiadamia binding o zmianie.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Powiadamia binding, że właściwość <paramref name="wlasciwosc"/> się zmieniła.
        /// </summary>
        protected void Powiadom([CallerMemberName] string wlasciwosc = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(wlasciwosc));
        }

        /// <summary>
        /// Ustawia <paramref name="pole"/> na <paramref name="wartosc"/> i — gdy się
        /// faktycznie zmieniła — wywołuje <see cref="Powiadom"/>.
        /// </summary>
        protected bool Ustaw<T>(ref T pole, T wartosc, [CallerMemberName] string wlasciwosc = null)
        {
            // Equal values return early without raising the event, which keeps two-way bindings
            // from echoing. Reference types without their own Equals compare by reference, so the
            // same mutated instance never notifies.
            if (EqualityComparer<T>.Default.Equals(pole, wartosc))
            {
                return false;
            }

            // The field is assigned before notifying so handlers reading the property see the new
            // value.
            pole = wartosc;
            Powiadom(wlasciwosc);
            return true;
        }
    }
}
