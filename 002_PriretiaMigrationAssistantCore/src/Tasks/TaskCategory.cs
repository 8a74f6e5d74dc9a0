using System.Collections.Generic;

namespace Priretia.MigrationAssistant.Core.Tasks
{
    /// <summary>
    /// Jedna gałąź drzewa zadań.
    /// </summary>
    /// <remarks>
    /// W lewym panelu aplikacji kategoria to gałąź (Kontrahenci, Towary i usługi, Dokumenty, Rozrachunki,
    /// Magazyny, Kartoteki pozostałe, Słowniki i konfiguracja, Pola własne, Spójność danych), a zadań jest wewnątrz
    /// ich kilkanaście — nie liczba punktowa. Dlatego w atrybucie nie ma żadnej liczby kategorii.
    /// </remarks>
    public enum TaskCategory
    {
        /// <summary>
        /// Member order does not drive the tree; WKolejnosciMenu fixes that order separately.
        /// </summary>
        Kontrahenci,
        Towary,
        Dokumenty,
        Rozrachunki,
        Magazyny,
        Kartoteki,
        Slowniki,
        PolaWlasne,
        Spojnosc
    }

    /// <summary>
    /// Nazwy wyświetlane kategorii — osobna klasa, bo linter i aplikacja muszą widzieć dokładnie to samo słowo
    /// (inaczej błąd lintera mówi co innego niż to, co operator widzi w drzewie).
    /// </summary>
    public static class TaskCategories
    {
        /// <summary>
        /// Every enum member needs an entry here, or the tree shows the raw enum name instead.
        /// </summary>
        private static readonly Dictionary<TaskCategory, string> Nazwy = new Dictionary<TaskCategory, string>
        {
            { TaskCategory.Kontrahenci,  "Kontrahenci" },
            { TaskCategory.Towary,       "Towary i usługi" },
            { TaskCategory.Dokumenty,    "Dokumenty" },
            { TaskCategory.Rozrachunki,  "Rozrachunki" },
            { TaskCategory.Magazyny,     "Magazyny i stany" },
            { TaskCategory.Kartoteki,    "Kartoteki pozostałe" },
            { TaskCategory.Slowniki,     "Słowniki i konfiguracja" },
            { TaskCategory.PolaWlasne,   "Pola własne" },
            { TaskCategory.Spojnosc,     "Spójność danych" }
        };

        /// <summary>
        /// An unmapped category falls back to its enum identifier, so the lookup never throws.
        /// </summary>
        public static string Nazwa(TaskCategory kategoria)
            => Nazwy.TryGetValue(kategoria, out var n) ? n : kategoria.ToString();

        /// <summary>
        /// Magazyny maps to "Towar" as well, because stock tasks act on goods; categories not
        /// listed here get "Rekord".
        /// </summary>
        private static readonly Dictionary<TaskCategory, string> Obiekty = new Dictionary<TaskCategory, string>
        {
            { TaskCategory.Kontrahenci, "Kontrahent" },
            { TaskCategory.Towary,      "Towar" },
            { TaskCategory.Dokumenty,   "Dokument" },
            { TaskCategory.Rozrachunki, "Rozrachunek" },
            { TaskCategory.Magazyny,    "Towar" }
        };

        /// <summary>Domyślny obiekt, gdy atrybut go nie poda; dla pozostałych kategorii "Rekord".</summary>
        public static string Obiekt(TaskCategory kategoria)
            => Obiekty.TryGetValue(kategoria, out var o) ? o : "Rekord";

        /// <summary>
        /// Kolejność w drzewie = kolejność obsługi dużej migracji (od trzonu modelu danych — kontrahentów — przez
        /// transakcyjne i magazynowe, po kartoteki i resztę). Jawna i stała, niezależna od kolejności enuma.
        /// </summary>
        public static IReadOnlyList<TaskCategory> WKolejnosciMenu()
            => new[]
            {
                TaskCategory.Kontrahenci, TaskCategory.Towary, TaskCategory.Dokumenty,
                TaskCategory.Rozrachunki, TaskCategory.Magazyny, TaskCategory.Kartoteki,
                TaskCategory.Slowniki, TaskCategory.PolaWlasne,
                TaskCategory.Spojnosc
            };
    }
}
