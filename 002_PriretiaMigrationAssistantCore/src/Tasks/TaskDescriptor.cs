/*
 * Builds, once per task type, an unchangeable description from its MigrationTaskAttribute and the
 * parameter type found in its class hierarchy, and keeps it in a process-wide cache. Dla is the
 * entry point and fails loudly for types without an attribute or Id. JestZadaniem is the filter
 * the catalog uses to pick task types. The read/write flags are derived from the Resources bits.
 * WplywNaMigracjeOpisy supplies the display texts for the impact value, shared by every caller.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Priretia.MigrationAssistant.Core.Tasks
{
    /// <summary>
    /// Kanoniczny opis jednego zadania: skąd się wziął (typ, atrybut, parametry).
    /// </summary>
    public sealed class TaskDescriptor
    {
        /// <summary>
        /// Keyed by task type. Under a race, GetOrAdd may run Zbuduj more than once for the same
        /// type, but only one result is stored and returned.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, TaskDescriptor> Cache
            = new ConcurrentDictionary<Type, TaskDescriptor>();

        private TaskDescriptor(Type typZadania, MigrationTaskAttribute atrybut, Type typParametrow)
        {
            TypZadania = typZadania;
            TypParametrow = typParametrow;
            // The Id is copied as given; uniqueness, ignoring case, is checked by
            // TaskCatalog.FromTypes and not here.
            Id = atrybut.Id;
            Kategoria = atrybut.Kategoria;
            Nazwa = atrybut.Nazwa;
            Opis = atrybut.Opis;
            // A blank Obiekt takes the category default, e.g. Magazyny gives "Towar" and Slowniki
            // gives "Rekord".
            Obiekt = string.IsNullOrWhiteSpace(atrybut.Obiekt)
                ? TaskCategories.Obiekt(atrybut.Kategoria)
                : atrybut.Obiekt;
            Resources = atrybut.Resources;
            Ryzyko = atrybut.Ryzyko;
            Wplyw = atrybut.Wplyw;
            Odwracalne = atrybut.Odwracalne;
            Kolejnosc = atrybut.Kolejnosc;
            Podstawowe = atrybut.Podstawowe;
        }

        public string Id { get; }
        public TaskCategory Kategoria { get; }
        public string Nazwa { get; }
        public string Opis { get; }
        public string Obiekt { get; }
        public TaskResources Resources { get; }
        public TaskRisk Ryzyko { get; }
        public WplywNaMigracje Wplyw { get; }
        public bool Odwracalne { get; }
        public int Kolejnosc { get; }
        public bool Podstawowe { get; }

        public Type TypZadania { get; }
        public Type TypParametrow { get; }

        public string NazwaKategorii => TaskCategories.Nazwa(Kategoria);
        public string NazwaWplywu => WplywNaMigracjeOpisy.Nazwa(Wplyw);
        public string SkutekPominiecia => WplywNaMigracjeOpisy.Skutek(Wplyw);
        public bool JestBlokerem => Wplyw == WplywNaMigracje.Bloker;
        /// <summary>
        /// Resources is tested bit by bit, so Sql | SqlWrite sets both UzywaSql and UzywaZapisuSql.
        /// </summary>
        public bool UzywaSql => (Resources & TaskResources.Sql) != 0;
        public bool UzywaSfery => (Resources & TaskResources.Sfera) != 0;
        public bool UzywaZapisuSql => (Resources & TaskResources.SqlWrite) != 0;
        /// <summary>Czy zadanie cokolwiek modyfikuje.</summary>
        public bool Zapisuje => UzywaSfery || UzywaZapisuSql;

        /// <summary>Bez fallbacku: typ bez atrybutu albo bez identyfikatora kończy się InvalidOperationException.</summary>
        public static TaskDescriptor Dla(Type typZadania)
        {
            if (typZadania == null) throw new ArgumentNullException(nameof(typZadania));
            // Zbuduj runs only on the first request for a type. If it throws, nothing is cached,
            // so a faulty type throws again on every call.
            return Cache.GetOrAdd(typZadania, Zbuduj);
        }

        /// <summary>Czy typ jest zadaniem (nieabstrakcyjna klasa, wprost lub przez swoją klasę bazową, implementuje <see cref="IMigrationTask"/> i ma atrybut).</summary>
        public static bool JestZadaniem(Type typ)
            => typ != null
               && !typ.IsAbstract
               && typeof(IMigrationTask).IsAssignableFrom(typ)
               && typ.GetCustomAttribute<MigrationTaskAttribute>() != null;

        /// <summary>
        /// Checks only the attribute and a non-blank Id. Abstractness and IMigrationTask are left
        /// to JestZadaniem.
        /// </summary>
        private static TaskDescriptor Zbuduj(Type typZadania)
        {
            // The attribute is declared with Inherited = false, so a subclass of an annotated task
            // fails here unless it has its own attribute.
            var atrybut = typZadania.GetCustomAttribute<MigrationTaskAttribute>();
            if (atrybut == null)
                throw new InvalidOperationException(
                    $"Typ {typZadania.FullName} nie ma atrybutu [MigrationTask].");
            if (string.IsNullOrWhiteSpace(atrybut.Id))
                throw new InvalidOperationException(
                    $"Zadanie {typZadania.FullName} nie ma identyfikatora.");

            return new TaskDescriptor(typZadania, atrybut, WyszukajTypParametrow(typZadania));
        }

        /// <summary>
        /// The base-class chain is searched first, e.g. a class derived from
        /// MigrationTaskBase&lt;BezParametrow&gt; gives BezParametrow. The result is null when
        /// neither pattern is found.
        /// </summary>
        private static Type WyszukajTypParametrow(Type typZadania)
        {
            // MigrationTaskBase<TParams> daje typowanie wprost; IParameterizedTask<TParams> to wariant z jawnym interfejsem.
            for (var baza = typZadania; baza != null; baza = baza.BaseType)
                if (baza.IsGenericType
                    && baza.GetGenericTypeDefinition() == typeof(MigrationTaskBase<>))
                    return baza.GetGenericArguments()[0];

            // If several IParameterizedTask<> interfaces are implemented, the first one
            // GetInterfaces returns is used, and that order is unspecified.
            return typZadania.GetInterfaces()
                .Where(i => i.IsGenericType
                    && i.GetGenericTypeDefinition() == typeof(IParameterizedTask<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();
        }

        /// <summary>
        /// Shows the Id, e.g. in the duplicate-Id and debugger output.
        /// </summary>
        public override string ToString() => Id;
    }

    /// <summary>
    /// Opisy wyświetlane wpływu zadania na migrację — osobna klasa, bo linter i aplikacja muszą pokazywać dokładnie to samo słowo
    /// (patrz <see cref="TaskCategories"/>).
    /// </summary>
    public static class WplywNaMigracjeOpisy
    {
        public static string Nazwa(WplywNaMigracje wplyw)
        {
            // Any value other than Bloker or Wolumen, including Higiena, maps to "Higiena".
            switch (wplyw)
            {
                case WplywNaMigracje.Bloker:
                    return "Bloker migracji";
                case WplywNaMigracje.Wolumen:
                    return "Mniej danych";
                default:
                    return "Higiena";
            }
        }

        public static string Skutek(WplywNaMigracje wplyw)
        {
            // Uses the same mapping as Nazwa, so the name and the effect text always describe the
            // same impact level.
            switch (wplyw)
            {
                case WplywNaMigracje.Bloker:
                    return "Bez tego migracja się nie uda albo nexo nie ruszy na tych danych.";
                case WplywNaMigracje.Wolumen:
                    return "Migracja przejdzie i bez tego — przeniesie tylko więcej niepotrzebnych danych.";
                default:
                    return "Pominięcie niczego nie psuje; to porządek dla wygody po migracji.";
            }
        }
    }
}
