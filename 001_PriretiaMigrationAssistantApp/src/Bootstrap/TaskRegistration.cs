using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;

namespace Priretia.MigrationAssistant.App.Bootstrap
{
    /// <summary>
    /// Rejestracja zadań migracji: nieabstrakcyjne typy z podanego zestawu, implementujące
    /// <see cref="IMigrationTask"/> i oznaczone atrybutem <see cref="MigrationTaskAttribute"/>.
    /// Zadania jako Transient; katalog, fabryki i runner jako Singleton.
    /// </summary>
    public static class TaskRegistration
    {
        public static IServiceCollection AddMigrationTasks(this IServiceCollection s, Assembly asm, bool tylkoPodstawowe = false)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            if (asm == null)
            {
                throw new ArgumentNullException(nameof(asm));
            }
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded, which stops startup.
            Type[] typy = asm.GetTypes()
                .Where(t => !t.IsAbstract && typeof(IMigrationTask).IsAssignableFrom(t) && t.GetCustomAttribute<MigrationTaskAttribute>() != null)
                .ToArray();
            foreach (Type typ in typy)
            {
                // rejestracja po typie konkretnym i po interfejsie
                s.AddTransient(typ);
                s.AddTransient(typeof(IMigrationTask), typ);
            }
            // katalog nad odnalezionymi typami; tylkoPodstawowe zawęża wybór (AppSettings.TylkoZadaniaPodstawowe)
            s.AddSingleton<ITaskCatalog>(_ => TaskCatalog.FromTypes(typy, tylkoPodstawowe));
            s.AddSingleton<IMigrationTaskFactory, MigrationTaskFactory>();
            // As a singleton, the context factory holds one SQL factory and one Sfera provider for
            // the whole application lifetime.
            s.AddSingleton<ITaskContextFactory, TaskContextFactory>(); // needs ISqlSessionFactory, ISferaSessionProvider
            s.AddSingleton<ITaskRunner, TaskRunner>();
            return s;
        }
    }
}
