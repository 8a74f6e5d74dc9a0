/*
 * Registers the reporting services as singletons in a Microsoft dependency injection container.
 * The SQLite journal goes into a data folder, which defaults to a fixed path under the user's
 * local application data.
 */
using System;
using System.IO;
using Priretia.MigrationAssistant.Core.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace Priretia.MigrationAssistant.Reporting
{
    /// <summary>Rejestracja warstwy raportowania w kontenerze DI hosta.</summary>
    public static class ServiceCollectionExtensions
    {
        /// <param name="katalogDanych">
        /// Katalog dziennika w danych użytkownika; <c>null</c> — domyślny
        /// (%LOCALAPPDATA%\PRIDEFEN\AsystentMigracjiGT).
        /// </param>
        public static IServiceCollection AddReporting(
            this IServiceCollection services,
            string katalogDanych = null)
        {
            if (services == null) { throw new ArgumentNullException(nameof(services)); }

            // Empty or whitespace input counts as absent, the same as null.
            if (string.IsNullOrWhiteSpace(katalogDanych))
            {
                katalogDanych = KatalogDomyslny();
            }

            services.AddSingleton<IXlsxExporter, XlsxExporter>();
            services.AddSingleton<IProfileStore, JsonProfileStore>();
            // The factory captures the folder chosen here. The journal, and with it its folder and
            // schema, is created on first resolution, not at registration.
            services.AddSingleton<IRunJournal>(_ =>
                new RunJournal(Path.Combine(katalogDanych, "dziennik.sqlite")));

            return services;
        }

        public static string KatalogDomyslny()
        {
            // Combines the local application data folder with two fixed subfolder names; nothing
            // is created here.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PRIDEFEN",
                "AsystentMigracjiGT");
        }
    }
}
