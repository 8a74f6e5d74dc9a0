/*
 * Registers the form-state stores, the main view model and the main window as singletons. Each
 * therefore resolves to one shared instance for the host's lifetime, and that lifetime is built by
 * HostSetup.Zbuduj.
 */
using Priretia.MigrationAssistant.App.ViewModels;
using Priretia.MigrationAssistant.App.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Priretia.MigrationAssistant.App.Bootstrap
{
    public static class ViewModelRegistration
    {
        public static IServiceCollection AddViewModels(this IServiceCollection s)
        {
            if (s == null)
            {
                throw new System.ArgumentNullException(nameof(s));
            }
            s.AddSingleton<TrybStore>();
            // logowanie zapamiętane między startami — wypełnia okno logowania
            s.AddSingleton<LogowanieStore>();
            s.AddSingleton<MainViewModel>();
            s.AddSingleton<MainWindow>();
            return s;
        }
    }
}
