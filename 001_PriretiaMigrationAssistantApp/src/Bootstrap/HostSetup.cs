/*
 * Reads layered JSON settings into an AppSettings object, then builds a generic host whose
 * container receives that object and every application service. Zbuduj calls Polaczenia(), which
 * throws InvalidOperationException when Baza is blank. Because that call sits inside
 * ConfigureServices, the failure surfaces from Build(), so a database must be chosen before the
 * host is built.
 */
using Priretia.MigrationAssistant.Data;
using Priretia.MigrationAssistant.Licensing;
using Priretia.MigrationAssistant.Reporting;
using Priretia.MigrationAssistant.Sfera;
using Priretia.MigrationAssistant.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;

namespace Priretia.MigrationAssistant.App.Bootstrap
{
    public static class HostSetup
    {
        /// <summary>
        /// Ustawienia z kolejnych warstw (ostatnia wygrywa): <c>appsettings.json</c> →
        /// <c>appsettings.local.json</c>; oba pliki opcjonalne.
        /// </summary>
        public static AppSettings WczytajUstawienia()
        {
            // The files are resolved against the application's base directory, not the current
            // working directory. Keys in appsettings.local.json override the same keys in
            // appsettings.json.
            IConfigurationRoot konfiguracja = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddJsonFile("appsettings.local.json", optional: true)
                .Build();
            var ustawienia = new AppSettings();
            // Binding matches configuration keys to properties by name. Properties absent from
            // both files keep their initializers, for example Serwer stays "(local)" and
            // MaksRekordowAnalizy stays 5000.
            konfiguracja.Bind(ustawienia);
            return ustawienia;
        }

        public static IHost Zbuduj(AppSettings ustawienia)
        {
            if (ustawienia == null)
            {
                throw new ArgumentNullException(nameof(ustawienia));
            }

            return new HostBuilder()
                .ConfigureServices((_, services) =>
                {
                    // The instance passed in is registered as is, so every consumer that resolves
                    // AppSettings gets this same object.
                    services.AddSingleton(ustawienia);
                    GtConnectionSettings polaczenia = ustawienia.Polaczenia();
                    services.AddGtSql(polaczenia.Analiza, polaczenia.Zapis)
                            .AddSfera(ustawienia.Sfera())
                            .AddMigrationTasks(typeof(TasksAssemblyMarker).Assembly, ustawienia.TylkoZadaniaPodstawowe)
                            .AddReporting(ustawienia.KatalogDanych)
                            .AddLicencjonowanie(ustawienia.Licencja())
                            .AddViewModels();
                    // The run directory is created while the container is configured. When
                    // KatalogPrzebiegow is blank, this is the "przebiegi" subfolder of the default
                    // folder.
                    Directory.CreateDirectory(ustawienia.KatalogPrzebiegowLubDomyslny);
                })
                .Build();
        }
    }
}
