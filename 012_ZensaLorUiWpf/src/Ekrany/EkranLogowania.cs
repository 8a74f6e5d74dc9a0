using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>Ekran logowania do konta pracownika: adres e-mail, hasło, zapamiętanie i „Zaloguj”, z wstążką konta nad formularzem.</summary>
public partial class EkranLogowania : UserControl
{
    private readonly StanLogowania _stan;

    /// <summary>Ekran dostaje gotowy stan logowania od okna nadrzędnego.</summary>
    public EkranLogowania(StanLogowania stan)
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        InitializeComponent();
        DataContext = stan;

        // The fields are filled before their handlers are attached, so these assignments are not
        // written back to the state.
        PoleAdresu.Text = stan.Email;
        PolePamietaj.IsChecked = stan.Zapamietaj;

        PoleAdresu.TextChanged += (_, _) => _stan.Email = PoleAdresu.Text;
        PoleHasla.PasswordChanged += (_, _) => _stan.Haslo = PoleHasla.Password;
        PolePamietaj.Checked += (_, _) => _stan.Zapamietaj = true;
        PolePamietaj.Unchecked += (_, _) => _stan.Zapamietaj = false;

        PoleAdresu.KeyDown += PoNacisnieciuKlawisza;
        PoleHasla.KeyDown += PoNacisnieciuKlawisza;
        PrzyciskZaloguj.Command = _stan.Zaloguj;
        PrzyciskRejestracji.Click += (_, _) => PoproszonoOKonto?.Invoke(this, EventArgs.Empty);
        PrzyciskResetu.Click += (_, _) => PoproszonoOReset?.Invoke(this, EventArgs.Empty);

        Loaded += PoWczytaniu;
        Unloaded += PoZwolnieniu;
    }

    /// <summary>Użytkownik poprosił o założenie konta. Ekran tylko zgłasza życzenie, a reakcja leży na oknie nadrzędnym.</summary>
    public event EventHandler? PoproszonoOKonto;

    /// <summary>Użytkownik poprosił o reset hasła. Obsługa jak przy <see cref="PoproszonoOKonto"/>.</summary>
    public event EventHandler? PoproszonoOReset;

    private void PoWczytaniu(object sender, RoutedEventArgs e)
    {
        // Subscribed on Loaded and removed on Unloaded, so the state passed in by the host holds
        // no handler of this screen while it is off screen.
        _stan.PropertyChanged += PoZmianieStanu;
        // Changes made while unloaded were not observed, so the view is rebuilt in full here.
        Odswiez();

        // Przy wypełnionym adresie fokus trafia na hasło, przy pustym na adres.
        if (string.IsNullOrWhiteSpace(PoleAdresu.Text))
        {
            PoleAdresu.Focus();
            Keyboard.Focus(PoleAdresu);
        }
        else
        {
            PoleHasla.Focus();
            Keyboard.Focus(PoleHasla);
        }
    }

    private void PoZwolnieniu(object sender, RoutedEventArgs e)
    {
        _stan.PropertyChanged -= PoZmianieStanu;
        // Clear also raises PasswordChanged, so leaving the screen empties Haslo in the state too.
        PoleHasla.Clear();
    }

    /// <summary>Enter wysyła formularz z obu pól, żeby nie trzeba było wracać na przycisk „Zaloguj”, o ile polecenie logowania jest dostępne.</summary>
    private void PoNacisnieciuKlawisza(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        // Enter is marked handled even when the command cannot run.
        e.Handled = true;
        // Execute is called directly here, bypassing the button's own disabling, so CanExecute
        // must be checked first.
        if (_stan.Zaloguj.CanExecute(null))
        {
            _stan.Zaloguj.Execute(null);
        }
    }

    private void PoZmianieStanu(object? nadawca, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // PasswordBox nie ma wiązalnej właściwości hasła, więc wyczyszczenie hasła w stanie
        // trzeba przenieść do pola ręcznie.
        if (e.PropertyName == nameof(StanLogowania.Haslo) && _stan.Haslo.Length == 0 && PoleHasla.Password.Length > 0)
        {
            PoleHasla.Clear();
        }

        Odswiez();
    }

    /// <summary>Całe odświeżenie widoku ze stanu w jednym miejscu: zasłona, podpowiedź adresu, wstążka i komunikat.</summary>
    private void Odswiez()
    {
        Zaslona.Visibility = _stan.Trwa ? Visibility.Visible : Visibility.Collapsed;

        var podpowiedz = _stan.PodpowiedzAdresu;
        PodpowiedzAdresu.Visibility = podpowiedz == null ? Visibility.Collapsed : Visibility.Visible;
        PodpowiedzAdresu.Text = podpowiedz ?? string.Empty;

        OdswiezWstazke();
        OdswiezKomunikat();
    }

    /// <summary>Wstążka jest budowana od nowa tylko wtedy, gdy stan wskazuje inny obiekt niż poprzednio; brak wstążki chowa jej miejsce.</summary>
    private void OdswiezWstazke()
    {
        var wstazka = _stan.Wstazka;
        if (wstazka == null)
        {
            MiejsceWstazki.Content = null;
            MiejsceWstazki.Visibility = Visibility.Collapsed;
            return;
        }

        // Tag holds the ribbon last built, so a refresh that leaves Wstazka unchanged keeps the
        // existing content instead of rebuilding it.
        if (MiejsceWstazki.Tag is WstazkaKontaPracownika poprzednia && poprzednia == wstazka)
        {
            return;
        }

        MiejsceWstazki.Tag = wstazka;
        MiejsceWstazki.Content = Budulec.Wstazka(wstazka);
        MiejsceWstazki.Visibility = Visibility.Visible;
    }

    /// <summary>Pasek komunikatu: tło, obwódka i ikona zależą od tego, czy operacja się udała.</summary>
    private void OdswiezKomunikat()
    {
        // A message that is only whitespace hides the banner.
        if (string.IsNullOrWhiteSpace(_stan.Komunikat))
        {
            PasekKomunikatu.Visibility = Visibility.Collapsed;
            return;
        }

        PasekKomunikatu.Visibility = Visibility.Visible;
        TekstKomunikatu.Text = _stan.Komunikat;

        string klucz, obwodka, pro;
        string geometria;
        if (_stan.Udalo)
        {
            klucz = "Pridefen.OkTlo";
            obwodka = "Pridefen.OkObwod";
            pro = "Pridefen.Ok";
            geometria = "Pridefen.Ikona.Ptaszek";
        }
        else
        {
            klucz = "Pridefen.AlarmTlo";
            obwodka = "Pridefen.AlarmObwod";
            pro = "Pridefen.Alarm";
            geometria = "Pridefen.Ikona.Alarm";
        }

        // A missing resource gives null, which leaves that brush or geometry unset instead of
        // throwing.
        PasekKomunikatu.Background = (Brush)TryFindResource(klucz);
        PasekKomunikatu.BorderBrush = (Brush)TryFindResource(obwodka);
        IkonaKomunikatu.Stroke = (Brush)TryFindResource(pro);
        IkonaKomunikatu.Data = (Geometry)TryFindResource(geometria);
    }
}
