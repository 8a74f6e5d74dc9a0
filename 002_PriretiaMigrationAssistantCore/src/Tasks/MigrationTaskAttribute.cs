using System;

namespace Priretia.MigrationAssistant.Core.Tasks
{
    /// <summary>
    /// To, co rozpoznaje aplikację jako zadanie: deklaruje, czego zadanie używa i co z tego wynika.
    /// </summary>
    /// <remarks>
    /// Atrybutu nie rejestruje się liczbą: w lewym panelu kategoria to gałąź, a nie liczba punktowa.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class MigrationTaskAttribute : Attribute
    {
        /// <summary>
        /// Stały identyfikator po polsku. Nazwy klas bywają mylące — identyfikator mówi wprost: "KontrahenciBezDanych".
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Has no default, so an attribute that omits it falls into the first enum member,
        /// Kontrahenci.
        /// </summary>
        public TaskCategory Kategoria { get; set; }

        /// <summary>Nazwa z żargonu nexo, jaką operator widzi w programie i będzie jej szukać: "Kontrahenci bez danych".</summary>
        public string Nazwa { get; set; }

        /// <summary>
        /// Dokładny skutek: co zadanie znajdzie, co konkretnie zrobi i co przez to zniknie z drzewa.
        /// </summary>
        public string Opis { get; set; }

        /// <summary>Rzecz, na której zadanie działa, w liczbie pojedynczej: "Kontrahent", "Dokument". Puste = domyślny dla kategorii.</summary>
        public string Obiekt { get; set; }

        /// <summary>Co dokładnie zadanie czyta i czy coś zapisuje. Deklaracja, nie wykrywanie — patrz <see cref="TaskResources"/>.</summary>
        public TaskResources Resources { get; set; } = TaskResources.Sql;

        /// <summary>Ryzyko zadania przy migracji.</summary>
        public TaskRisk Ryzyko { get; set; } = TaskRisk.Niskie;

        /// <summary>
        /// Only carried into the descriptor; nothing in the base class or the catalog acts on it.
        /// </summary>
        public bool Odwracalne { get; set; }

        /// <summary>Czy zadanie należy do katalogu zadań podstawowych.</summary>
        public bool Podstawowe { get; set; }

        /// <summary>
        /// Co pominięcie tego zadania daje migracji (<see cref="WplywNaMigracje"/>). Jawna deklaracja, nie wyliczana z zasobu.
        /// </summary>
        public WplywNaMigracje Wplyw { get; set; } = WplywNaMigracje.Higiena;

        /// <summary>Kolejność w obrębie kategorii. Niższa wyżej.</summary>
        public int Kolejnosc { get; set; } = 500;
    }
}
