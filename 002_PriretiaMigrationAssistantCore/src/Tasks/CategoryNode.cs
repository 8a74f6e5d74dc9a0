using System.Collections.Generic;

namespace Priretia.MigrationAssistant.Core.Tasks
{
    /// <summary>
    /// Drzewo katalogu po kategoriach — to rysuje lewy panel aplikacji i z nim nie powinno być żadnej drugiej, ręcznie utrzymywanej listy.
    /// </summary>
    public sealed class CategoryNode
    {
        /// <summary>
        /// The caller supplies the tasks already filtered to this category and sorted; the node
        /// neither sorts nor checks them.
        /// </summary>
        public CategoryNode(TaskCategory kategoria, IReadOnlyList<TaskDescriptor> zadania)
        {
            Kategoria = kategoria;
            Zadania = zadania;
        }

        public TaskCategory Kategoria { get; }
        public string Nazwa => TaskCategories.Nazwa(Kategoria);
        public IReadOnlyList<TaskDescriptor> Zadania { get; }
        /// <summary>
        /// Only the catalog builds nodes, and it drops every node where this count is zero.
        /// </summary>
        public int Liczba => Zadania.Count;
    }
}
