/*
 * Base for bindable objects: property setters call Ustaw, which stores a changed value and raises
 * PropertyChanged, with the compiler supplying the caller's property name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZensaLor.Ui.Presentation.Podstawy
{
    public abstract class ObiektObserwowalny : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Zglos([CallerMemberName] string nazwa = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nazwa));
        }

        protected bool Ustaw<T>(
            ref T pole,
            T wartosc,
            [CallerMemberName] string nazwa = null)
        {
            // Equal values return false and raise no event, so repeated assignments cause no
            // redundant notifications.
            if (EqualityComparer<T>.Default.Equals(pole, wartosc))
            {
                return false;
            }

            // The field is written before notifying, so handlers that read the property see the
            // new value.
            pole = wartosc;
            Zglos(nazwa);
            return true;
        }
    }
}
