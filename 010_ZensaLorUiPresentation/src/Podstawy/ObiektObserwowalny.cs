/*
 * Base for view models that raise PropertyChanged. Derived setters call Ustaw, which writes the
 * field and notifies only when the value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZensaLor.Ui.Presentation.Podstawy
{
    public abstract class ObiektObserwowalny : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void Zglos([CallerMemberName] string? nazwa = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nazwa));
        }

        /// <summary>
        /// Equality uses the type's default comparer, and an equal value returns false without
        /// raising the event. The property name is filled in from the calling member.
        /// </summary>
        protected bool Ustaw<T>(ref T pole, T wartosc, [CallerMemberName] string? nazwa = null)
        {
            if (EqualityComparer<T>.Default.Equals(pole!, wartosc!))
            {
                return false;
            }

            pole = wartosc;
            Zglos(nazwa);
            return true;
        }
    }
}
