using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Priretia.MigrationAssistant.App.Bootstrap;
using Priretia.MigrationAssistant.App.ViewModels;
using Priretia.MigrationAssistant.App.Views;
using Priretia.MigrationAssistant.Licensing;

namespace Priretia.MigrationAssistant.App;

/// <summary>
/// Start programu: ustawienia, logowanie do bazy, host usług, tryb pracy, licencja i okno główne.
/// Host (z sesją Sfery i licencją) jest zwalniany przy wyjściu.
/// </summary>
public partial class App : Application
{
    private IHost? _host;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        try
        {
            await UruchomAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Nie udało się uruchomić programu: " + ex.Message, "Asystent Migracji GT→nexo",
                MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(1);
        }
    }

    private async Task UruchomAsync()
    {
        // The host needs the company database, so it is built only after a confirmed login.
        var ustawienia = HostSetup.WczytajUstawienia();
        if (!LogowanieWindow.Pokaz(ustawienia, new LogowanieStore(ustawienia)))
        {
            Shutdown();
            return;
        }

        _host = HostSetup.Zbuduj(ustawienia);
        await _host.StartAsync();
        var uslugi = _host.Services;

        var tryby = uslugi.GetRequiredService<TrybStore>();
        var wybor = tryby.Wczytaj();
        if (wybor.PytajPonownie)
        {
            wybor = WyborTrybuWindow.Pokaz(null, wybor);
            tryby.Zapisz(wybor);
        }

        var model = uslugi.GetRequiredService<MainViewModel>();
        model.Tryb = DostepnoscTrybu.Dozwolony(wybor.Tryb);
        model.PanelPlanuRozwiniety = wybor.PanelPlanuRozwiniety;

        // State and work reports of the licence may come from a background thread.
        var licencja = uslugi.GetService<ILicencjaPridefen>();
        if (licencja is not null)
        {
            licencja.StanZmieniony += (_, stan) => Dispatcher.BeginInvoke(() => model.ZglosStanLicencji(stan));
            licencja.PracaZmieniona += (_, praca) => Dispatcher.BeginInvoke(() => model.ZglosPraceLicencji(praca.Trwa, praca.Opis));
        }

        var okno = uslugi.GetRequiredService<MainWindow>();
        MainWindow = okno;
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        okno.Show();

        if (licencja is not null)
        {
            // The licence check decides what the model allows (real writes need a valid licence).
            model.ZglosStanLicencji(await licencja.ZalatwZOperatoremAsync(CancellationToken.None));
            licencja.WlaczPowiadomienia();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_host is not null)
        {
            try { _host.StopAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult(); } catch { }
            _host.Dispose();
            _host = null;
        }
        base.OnExit(e);
    }
}
