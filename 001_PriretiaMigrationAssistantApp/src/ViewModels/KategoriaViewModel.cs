/*
 * Wraps one catalog category and its tasks as a tree branch. The constructor takes the category
 * and name from the node and copies the given tasks into an observable collection. The branch's
 * expanded state sits in its own field and is set through Ustaw.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.App.ViewModels;

public sealed class KategoriaViewModel : ObservableObject
{
    private bool _rozwinieta;

    public KategoriaViewModel(CategoryNode node, IEnumerable<ZadanieViewModel> zadania)
    {
        Kategoria = node.Kategoria;
        Nazwa = node.Nazwa;
        // The tasks are copied into a new collection, so the tree updates only when this
        // collection changes, not the source sequence.
        Zadania = new ObservableCollection<ZadanieViewModel>(zadania);
    }

    public TaskCategory Kategoria { get; }
    public string Nazwa { get; }
    public ObservableCollection<ZadanieViewModel> Zadania { get; }

    /// <summary>Liczba zadań w kategorii — gałąź mówi „Aktualizacje (16)", nie tylko nazwę.</summary>
    public int Liczba => Zadania.Count;

    /// <summary>
    /// For example, Nazwa "Raporty" with 3 tasks displays "Raporty (3)".
    /// </summary>
    public override string ToString() => $"{Nazwa} ({Liczba})";

    public bool Rozwinieta
    {
        get => _rozwinieta;
        set => Ustaw(ref _rozwinieta, value);
    }
}
