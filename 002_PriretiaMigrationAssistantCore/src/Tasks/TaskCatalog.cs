using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Priretia.MigrationAssistant.Core.Tasks
{
    /// <summary>
    /// Instancja <see cref="ITaskCatalog"/>: katalog zbudowany z typów zadań. To ten sam obiekt, na którym stoi i aplikacja, i linter.
    /// </summary>
    /// <remarks>
    /// Katalog z założenia niemutowalny — powstaje w jednym przebiegu i nic do niego potem nie dochodzi ani z niego nie ubywa.
    /// </remarks>
    public sealed class TaskCatalog : ITaskCatalog
    {
        private readonly Dictionary<string, TaskDescriptor> _poId;

        private TaskCatalog(IReadOnlyList<TaskDescriptor> deskryptory)
        {
            Wszystkie = deskryptory;
            // Uses the same case-insensitive comparer as the duplicate check in FromTypes, so
            // ToDictionary cannot throw on duplicates here.
            _poId = deskryptory.ToDictionary(d => d.Id, StringComparer.OrdinalIgnoreCase);
            // The order comes from WKolejnosciMenu, not from the enum, and a category with no
            // tasks gets no branch.
            Drzewo = TaskCategories.WKolejnosciMenu()
                .Select(k => new CategoryNode(k, deskryptory.Where(d => d.Kategoria == k)
                                                            .OrderBy(d => d.Kolejnosc)
                                                            .ThenBy(d => d.Nazwa, StringComparer.CurrentCulture)
                                                            .ToArray()))
                .Where(n => n.Liczba > 0)
                .ToArray();
        }

        public IReadOnlyList<TaskDescriptor> Wszystkie { get; }
        public IReadOnlyList<CategoryNode> Drzewo { get; }

        /// <summary>
        /// Buduje katalog ze wszystkich klas <see cref="IMigrationTask"/> znalezionych w assembly.
        /// </summary>
        /// <remarks>
        /// Samo zaimplementowanie interfejsu nic nie znaczy (a nadal trzeba pamiętać o atrybucie) — to lustro
        /// warunku z <see cref="TaskDescriptor.JestZadaniem"/>.
        /// </remarks>
        public static TaskCatalog FromTypes(IEnumerable<Type> typy)
            => FromTypes(typy, false);

        /// <summary>
        /// Jak <see cref="FromTypes(IEnumerable{Type})"/>, z możliwością ograniczenia katalogu do zadań podstawowych.
        /// </summary>
        public static TaskCatalog FromTypes(IEnumerable<Type> typy, bool tylkoPodstawowe)
        {
            if (typy == null) throw new ArgumentNullException(nameof(typy));

            // A type that implements the interface but lacks the attribute is dropped silently
            // here instead of throwing in Dla.
            var deskryptory = typy.Where(TaskDescriptor.JestZadaniem)
                                  .Select(TaskDescriptor.Dla)
                                  .ToArray();

            if (tylkoPodstawowe)
            {
                var podstawowe = deskryptory.Where(d => d.Podstawowe).ToArray();
                // An empty filtered catalog is refused, but an empty full catalog is still
                // accepted.
                if (podstawowe.Length == 0)
                    throw new InvalidOperationException(
                        "Zażądano katalogu zadań podstawowych, a żadne zadanie nie ma Podstawowe = true — " +
                        "aplikacja wystartowałaby z pustym drzewem.");
                deskryptory = podstawowe;
            }

            // Checked after filtering, so two tasks sharing an Id fail only when both survive the
            // filter; the comparison ignores case.
            var zdublowane = deskryptory.GroupBy(d => d.Id, StringComparer.OrdinalIgnoreCase)
                                        .FirstOrDefault(g => g.Count() > 1);
            if (zdublowane != null)
                throw new InvalidOperationException(
                    $"Dwa zadania mają ten sam identyfikator: {zdublowane.Key} — " +
                    $"{string.Join(", ", zdublowane.Select(d => d.TypZadania.Name))}");

            return new TaskCatalog(deskryptory);
        }

        /// <summary>
        /// Katalog z całego assembly — to, co wywołuje aplikacja przy starcie; test lintera ma zamiast tego
        /// <see cref="FromTypes(IEnumerable{Type})"/> dostać zbiór jawnie przygotowanych typów.
        /// </summary>
        public static TaskCatalog FromAssembly(Assembly asm)
        {
            if (asm == null) throw new ArgumentNullException(nameof(asm));
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly fails to
            // load.
            return FromTypes(asm.GetTypes());
        }

        public static TaskCatalog FromAssembly(Assembly asm, bool tylkoPodstawowe)
        {
            if (asm == null) throw new ArgumentNullException(nameof(asm));
            return FromTypes(asm.GetTypes(), tylkoPodstawowe);
        }

        /// <summary>
        /// A null or whitespace id returns null instead of throwing; any other id is matched
        /// without regard to case.
        /// </summary>
        public TaskDescriptor Znajdz(string id)
            => string.IsNullOrWhiteSpace(id) ? null : _poId.TryGetValue(id, out var d) ? d : null;

        public IReadOnlyList<TaskDescriptor> Filtruj(string fraza)
        {
            // An empty phrase returns the same list instance as Wszystkie, not a copy.
            if (string.IsNullOrWhiteSpace(fraza)) return Wszystkie;
            var f = fraza.Trim();
            return Wszystkie.Where(d => Zawiera(d.Nazwa, f) || Zawiera(d.Id, f)
                                     || Zawiera(d.Opis, f) || Zawiera(d.NazwaKategorii, f))
                            .ToArray();
        }

        /// <summary>
        /// A null or empty field never matches; the phrase is matched as a substring, ignoring case
        /// under the current culture.
        /// </summary>
        private static bool Zawiera(string tekst, string fraza)
            => !string.IsNullOrEmpty(tekst)
               && tekst.IndexOf(fraza, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }
}
