using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Priretia.MigrationAssistant.Core.Parameters
{
    /// <summary>
    /// Odczyt specyfikacji parametrów przez refleksję.
    /// Wynik jest cachowany per typ.
    /// </summary>
    public static class ParameterInspector
    {
        /// <summary>
        /// The cache is never cleared, so each descriptor array is built once per type and shared
        /// by every caller for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ParameterDescriptor[]> Cache
            = new ConcurrentDictionary<Type, ParameterDescriptor[]>();

        /// <summary>Deklaracja formularza dla typu. Pusta dla <c>null</c>.</summary>
        public static IReadOnlyList<ParameterDescriptor> Opisz(Type typParametrow)
        {
            // Null yields an empty list rather than throwing, so a task without parameters still
            // gets a form with no fields.
            if (typParametrow == null)
            {
                return new ParameterDescriptor[0];
            }

            // Only public instance properties marked with ParamAttribute are listed, sorted by
            // Kolejnosc and then ordinally by name, so equal orders still give a stable field
            // order.
            return Cache.GetOrAdd(typParametrow, t => t
                .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Select(p => new { p, atr = p.GetCustomAttribute<ParamAttribute>() })
                .Where(x => x.atr != null)
                .Select(x => new ParameterDescriptor(x.p, x.atr))
                .OrderBy(d => d.Kolejnosc)
                .ThenBy(d => d.Nazwa, StringComparer.Ordinal)
                .ToArray());
        }

        /// <summary>Deklaracja formularza dla instancji.</summary>
        public static IReadOnlyList<ParameterDescriptor> Opisz(ITaskParameters parametry)
            => parametry == null ? new ParameterDescriptor[0] : Opisz(parametry.GetType());

        /// <summary>Tworzy nowy (domyślnie wypełniony) obiekt parametrów danego typu.</summary>
        public static ITaskParameters Utworz(Type typParametrow)
        {
            if (typParametrow == null)
            {
                // A null type gives a BezParametrow object instead of an exception, matching the
                // empty description above.
                return new BezParametrow();
            }
            if (!typeof(ITaskParameters).IsAssignableFrom(typParametrow))
            {
                throw new InvalidOperationException(
                    "Typ " + typParametrow.FullName + " nie implementuje ITaskParameters.");
            }
            // This needs a public parameterless constructor; without one, Activator throws at run
            // time.
            return (ITaskParameters)Activator.CreateInstance(typParametrow);
        }

        /// <summary>
        /// Cofa do <c>null</c> wszystkie parametry, które deskryptor uznaje za nieistniejące
        /// w bieżącej definicji bazy.
        /// </summary>
        /// <returns>True, gdy cofnięto choć jeden parametr.</returns>
        public static bool CofnijBezSfery(ITaskParameters parametry)
        {
            bool cofnieto = false;
            foreach (ParameterDescriptor d in Opisz(parametry))
            {
                // Uses |= rather than || so every descriptor is visited even after the first one
                // returns true.
                cofnieto |= d.CofnijBezSfery(parametry);
            }
            return cofnieto;
        }

        /// <summary>Płytka kopia parametrów (pomija właściwości tylko do odczytu).</summary>
        public static ITaskParameters Kopiuj(ITaskParameters zrodlo)
        {
            if (zrodlo == null)
            {
                return null;
            }
            ITaskParameters kopia = (ITaskParameters)Activator.CreateInstance(zrodlo.GetType());
            foreach (ParameterDescriptor d in Opisz(zrodlo))
            {
                // Read-only properties are skipped because they cannot be set on the copy, which
                // keeps whatever its constructor gave them.
                if (!d.TylkoDoOdczytu)
                {
                    // The copy is shallow: reference values such as lists end up shared between
                    // the source and the copy.
                    d.Ustaw(kopia, d.Pobierz(zrodlo));
                }
            }
            return kopia;
        }
    }
}
