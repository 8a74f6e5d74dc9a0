using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Pulpit licencji. Pokazuje licencje aplikacji w zakładkach aktywnych i historii,
/// pasek konta i komunikaty. Prośby o logowanie, wylogowanie, zakup i wersję
/// demonstracyjną są meldowane właścicielowi ekranu przez zdarzenia.
/// </summary>
public partial class EkranPulpitu : UserControl
{
    private readonly StanPulpitu _stan;

    public EkranPulpitu(StanPulpitu stan, ICommand polecenieOtworz, ICommand poleceniePrzedluz)
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));

        InitializeComponent();

        PolecenieOtworz = polecenieOtworz;
        PoleceniePrzedluz = poleceniePrzedluz;

        // The ItemsSource bindings for Licencje and Historia in XAML resolve against this.
        DataContext = stan;
        PrzyciskSynchronizuj.Command = stan.Synchronizuj;
        PrzyciskPonow.Command = stan.Odswiez;

        // This is evaluated once. Odswiez never updates it, so later changes to MoznaDokupic are
        // not reflected.
        PrzyciskDokup.Visibility = stan.MoznaDokupic ? Visibility.Visible : Visibility.Collapsed;

        Loaded += PoWczytaniu;
        Unloaded += PoZwolnieniu;
    }

    /// <summary>Polecenie otwierające licencję, przekazane przez właściciela ekranu.</summary>
    public ICommand PolecenieOtworz { get; }

    /// <summary>Polecenie przedłużające licencję, przekazane przez właściciela ekranu.</summary>
    public ICommand PoleceniePrzedluz { get; }

    /// <summary>Zgłaszane, gdy użytkownik prosi o wersję demonstracyjną.</summary>
    public event EventHandler? PoproszonoODemo;

    /// <summary>Zgłaszane przy prośbie o licencje konta.</summary>
    public event EventHandler? PoproszonoOLicencjeKonta;

    /// <summary>Zgłaszane, gdy niezalogowany użytkownik prosi o zalogowanie.</summary>
    public event EventHandler? PoproszonoOLogowanie;

    /// <summary>Zgłaszane, gdy zalogowany użytkownik prosi o wylogowanie.</summary>
    public event EventHandler? PoproszonoOWylogowanie;

    /// <summary>Zgłaszane, gdy użytkownik chce dokupić licencję.</summary>
    public event EventHandler? PoproszonoOZakup;

    /// <summary>
    /// Meldowane przez właściciela ekranu po rozstrzygnięciu logowania. Pokazuje pasek konta
    /// z tożsamością albo zachętą do zalogowania.
    /// </summary>
    public void PokazKonto(bool zalogowany, string? email)
    {
        PasekKonta.Visibility = Visibility.Visible;

        if (zalogowany)
        {
            // A null email falls back to a fixed account name.
            TekstKonta.Text = $"Zalogowany jako {email ?? "konto Pridefen"}.";
            PrzyciskKonta.Content = "Wyloguj";
        }
        else
        {
            TekstKonta.Text = "Nie jesteś zalogowany. Zaloguj się, żeby przedłużać licencje i zwalniać stanowiska - " +
                              "do zwykłej pracy z programem logowanie nie jest potrzebne.";
            PrzyciskKonta.Content = "Zaloguj się";
        }
    }

    /// <summary>
    /// Login state is read back from the button caption, so the caption "Wyloguj" set in PokazKonto
    /// must stay identical to this literal. Before the first PokazKonto call, Content is null and
    /// the user counts as logged out.
    /// </summary>
    private bool CzyZalogowany => Equals(PrzyciskKonta.Content, "Wyloguj");

    private void PoWczytaniu(object sender, RoutedEventArgs e)
    {
        // Subscriptions are made on Loaded and removed on Unloaded, so a control that is loaded
        // again gets exactly one handler each time. The state object also does not keep the screen
        // alive once it leaves the tree.
        _stan.PropertyChanged += PoZmianieStanu;
        _stan.Licencje.CollectionChanged += PoZmianieListy;
        _stan.Historia.CollectionChanged += PoZmianieListy;

        ZakladkaAktywne.Checked += PoWyborzeZakladki;
        ZakladkaHistoria.Checked += PoWyborzeZakladki;
        PrzyciskDemoPusty.Click += ZglosProsbeODemo;
        PrzyciskKonta.Click += ZglosProsbeOKonto;
        PrzyciskDokup.Click += ZglosProsbeOZakup;

        Odswiez();
        Przewijanie.ScrollToHome();
    }

    private void PoZwolnieniu(object sender, RoutedEventArgs e)
    {
        PrzyciskDemoPusty.Click -= ZglosProsbeODemo;
        PrzyciskKonta.Click -= ZglosProsbeOKonto;
        PrzyciskDokup.Click -= ZglosProsbeOZakup;

        _stan.PropertyChanged -= PoZmianieStanu;
        _stan.Licencje.CollectionChanged -= PoZmianieListy;
        _stan.Historia.CollectionChanged -= PoZmianieListy;

        ZakladkaAktywne.Checked -= PoWyborzeZakladki;
        ZakladkaHistoria.Checked -= PoWyborzeZakladki;
    }

    private void PoWyborzeZakladki(object sender, RoutedEventArgs e)
    {
        // Any sender other than ZakladkaHistoria selects the active tab.
        _stan.Zakladka = sender == ZakladkaHistoria ? ZakladkaPulpitu.Historia : ZakladkaPulpitu.Aktywne;
    }

    private void ZglosProsbeODemo(object sender, RoutedEventArgs e)
    {
        PoproszonoODemo?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Meldowane przez właściciela ekranu po sprawdzeniu dostępności wersji demonstracyjnej.
    /// Przycisk znika, gdy demo zostało użyte ze wszystkich stanowisk.
    /// </summary>
    public void PokazWejscieDemo(DostepnoscDemo dostepnosc)
    {
        // Every value other than Brak shows the button. It is still only seen
        // while StanPusty is visible.
        PrzyciskDemoPusty.Visibility = dostepnosc == DostepnoscDemo.Brak
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private void ZglosProsbeOZakup(object sender, RoutedEventArgs e)
    {
        PoproszonoOZakup?.Invoke(this, EventArgs.Empty);
    }

    private void ZglosProsbeOKonto(object sender, RoutedEventArgs e)
    {
        if (CzyZalogowany)
        {
            PoproszonoOWylogowanie?.Invoke(this, EventArgs.Empty);
            return;
        }

        PoproszonoOLogowanie?.Invoke(this, EventArgs.Empty);
    }

    private void PoZmianieStanu(object? nadawca, PropertyChangedEventArgs e)
    {
        Odswiez();
    }

    private void PoZmianieListy(object? nadawca, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        Odswiez();
    }

    private void Odswiez()
    {
        var zajety = _stan.Trwa;

        Zaslona.Visibility = zajety ? Visibility.Visible : Visibility.Collapsed;
        // The overlay text is set even while the overlay is collapsed. Sync gets its own wording.
        TekstZaslony.Text = _stan.Synchronizuj.Trwa
            ? "Łączę się z serwerem licencji…"
            : "Wczytuję licencje…";

        var jestKomunikat = !string.IsNullOrWhiteSpace(_stan.Komunikat);

        PasekKomunikatu.Visibility = jestKomunikat ? Visibility.Visible : Visibility.Collapsed;
        TekstKomunikatu.Text = _stan.Komunikat ?? string.Empty;
        PrzyciskPonow.Visibility = _stan.MoznaPonowic ? Visibility.Visible : Visibility.Collapsed;

        var pokazujeHistorie = _stan.PokazujeHistorie;

        // Setting IsChecked raises Checked when the value changes, and that handler writes the tab
        // back into _stan.Zakladka. This can trigger another Odswiez.
        ZakladkaAktywne.IsChecked = !pokazujeHistorie;
        ZakladkaHistoria.IsChecked = pokazujeHistorie;

        LicznikAktywnych.Text = _stan.Licencje.Count.ToString(CultureInfo.CurrentCulture);
        LicznikHistorii.Text = _stan.Historia.Count.ToString(CultureInfo.CurrentCulture);

        ListaLicencji.Visibility = pokazujeHistorie ? Visibility.Collapsed : Visibility.Visible;
        PanelHistorii.Visibility = pokazujeHistorie ? Visibility.Visible : Visibility.Collapsed;

        // The empty state, which holds the demo button, appears only on the active tab with an
        // empty list and no message. This keeps an error text and "no licences" from showing
        // together.
        StanPusty.Visibility = !pokazujeHistorie && _stan.PustaLista && !jestKomunikat
            ? Visibility.Visible
            : Visibility.Collapsed;

        // This sits inside PanelHistorii, so it is hidden on the active tab whatever its own
        // visibility.
        HistoriaPusta.Visibility = _stan.PustaHistoria ? Visibility.Visible : Visibility.Collapsed;

        TekstHistorii.Visibility = _stan.PustaHistoria ? Visibility.Collapsed : Visibility.Visible;
        TekstHistorii.Text = _stan.PodsumowanieHistorii;

        Podtytul.Text = _stan.Podsumowanie;
    }
}
