using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>
    /// Kolekcja pod duże wyniki:
    ///
    /// - <see cref="ZastapWszystkie"/>: jedno `Reset`, nie tysiąc `Add`.
    /// - <see cref="WyczyscSzybko"/>: czyści kolekcję jednym `Reset`.
    ///
    /// Powiadomienie: `Count`, `Item[]`, a potem `Reset`.
    /// </summary>
    public sealed class KolekcjaWynikow<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Fills the inner list without per-item events, so a bound grid rebuilds once. Throws on
        /// null before clearing, so the old contents survive a null argument.
        /// </summary>
        public void ZastapWszystkie(IEnumerable<T> nowe)
        {
            if (nowe == null)
                throw new System.ArgumentNullException(nameof(nowe));

            Items.Clear();
            foreach (var element in nowe)
                Items.Add(element);

            Powiadom();
        }

        /// <summary>
        /// An empty collection returns early and raises no Reset, sparing bound views a needless
        /// rebuild.
        /// </summary>
        public void WyczyscSzybko()
        {
            if (Items.Count == 0)
                return;

            Items.Clear();
            Powiadom();
        }

        /// <summary>
        /// Items was changed directly, which raises nothing by itself, so Count and the indexer are
        /// announced by hand before the Reset.
        /// </summary>
        private void Powiadom()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
