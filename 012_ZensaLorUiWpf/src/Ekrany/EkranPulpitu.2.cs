/*
 * A WPF control that shows licence state from a shared StanPulpitu object and turns button clicks
 * into events for the host to handle. While loaded, it listens for changes to the state and to its
 * two collections. Each change runs Odswiez, which sets visibility and text on the named elements
 * directly, alongside the DataContext bindings. Handlers are attached on Loaded and removed on
 * Unloaded, so the state keeps no handler references to an unloaded control.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZensaLor.Ui.Presentation;

namespace ZensaLor.Ui.Wpf.Ekrany
{
    /// <summary>
    /// Ekran pulpitu licencji: lista aktywnych licencji, historia, pasek konta i komunikatów.
    /// </summary>
    public partial class EkranPulpitu : UserControl
    {
        /// <summary>
        /// Shared state read by Odswiez; the only value this control writes back is Zakladka, when
        /// a tab is chosen.
        /// </summary>
        private readonly StanPulpitu _stan;

        public EkranPulpitu(StanPulpitu stan, ICommand polecenieOtworz, ICommand poleceniePrzedluz)
        {
            // Checked before InitializeComponent, so a null state never reaches any handler or
            // element setup.
            _stan = stan ?? throw new ArgumentNullException(nameof(stan));
            InitializeComponent();
            PolecenieOtworz = polecenieOtworz;
            PoleceniePrzedluz = poleceniePrzedluz;
            DataContext = stan;
            PrzyciskSynchronizuj.Command = stan.Synchronizuj;
            PrzyciskPonow.Command = stan.Odswiez;
            // Set once here; Odswiez never updates this button, so later changes to MoznaDokupic
            // do not show.
            PrzyciskDokup.Visibility = stan.MoznaDokupic ? Visibility.Visible : Visibility.Collapsed;
            // Subscriptions are paired with Loaded and Unloaded rather than made in the
            // constructor, so a control that is loaded again attaches its handlers again.
            Loaded += PoWczytaniu;
            Unloaded += PoZwolnieniu;
        }

        public ICommand PolecenieOtworz { get; }

        public ICommand PoleceniePrzedluz { get; }

        public event EventHandler PoproszonoODemo;
        public event EventHandler PoproszonoOLicencjeKonta;
        public event EventHandler PoproszonoOLogowanie;
        public event EventHandler PoproszonoOWylogowanie;
        public event EventHandler PoproszonoOZakup;

        /// <summary>
        /// The button caption set here also serves as the login flag read by CzyZalogowany. A null
        /// email falls back to a generic account name.
        /// </summary>
        public void PokazKonto(bool zalogowany, string email)
        {
            PasekKonta.Visibility = Visibility.Visible;
            if (zalogowany)
            {
                TekstKonta.Text = "Zalogowany jako " + (email ?? "konto Pridefen") + ".";
                PrzyciskKonta.Content = "Wyloguj";
                return;
            }
            TekstKonta.Text = "Nie jesteś zalogowany. Zaloguj się, żeby przedłużać licencje i zwalniać stanowiska — do zwykłej pracy z programem logowanie nie jest potrzebne.";
            PrzyciskKonta.Content = "Zaloguj się";
        }

        /// <summary>
        /// Compares against the exact caption set by PokazKonto, so the two strings must change
        /// together. Before PokazKonto runs, this is false unless the markup's caption is
        /// "Wyloguj".
        /// </summary>
        private bool CzyZalogowany => Equals(PrzyciskKonta.Content, "Wyloguj");

        private void PoWczytaniu(object sender, RoutedEventArgs e)
        {
            _stan.PropertyChanged += PoZmianieStanu;
            _stan.Licencje.CollectionChanged += PoZmianieListy;
            _stan.Historia.CollectionChanged += PoZmianieListy;
            ZakladkaAktywne.Checked += PoWyborzeZakladki;
            ZakladkaHistoria.Checked += PoWyborzeZakladki;
            PrzyciskDemoPusty.Click += ZglosProsbeODemo;
            PrzyciskKonta.Click += ZglosProsbeOKonto;
            PrzyciskDokup.Click += ZglosProsbeOZakup;
            // Changes made before Loaded were not observed, so an initial refresh syncs the view.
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
            // Any sender other than ZakladkaHistoria is treated as the active tab.
            _stan.Zakladka = sender == ZakladkaHistoria ? ZakladkaPulpitu.Historia : ZakladkaPulpitu.Aktywne;
        }

        private void ZglosProsbeODemo(object sender, RoutedEventArgs e)
        {
            PoproszonoODemo?.Invoke(this, EventArgs.Empty);
        }

        public void PokazWejscieDemo(DostepnoscDemo dostepnosc)
        {
            // Every value except Niedostepne shows the button.
            var widocznosc = dostepnosc != DostepnoscDemo.Niedostepne ? Visibility.Visible : Visibility.Collapsed;
            PrzyciskDemoPusty.Visibility = widocznosc;
        }

        private void ZglosProsbeOZakup(object sender, RoutedEventArgs e)
        {
            PoproszonoOZakup?.Invoke(this, EventArgs.Empty);
        }

        private void ZglosProsbeOKonto(object sender, RoutedEventArgs e)
        {
            // Whether this raises logout or login depends only on the caption PokazKonto last set.
            if (CzyZalogowany)
            {
                PoproszonoOWylogowanie?.Invoke(this, EventArgs.Empty);
                return;
            }
            PoproszonoOLogowanie?.Invoke(this, EventArgs.Empty);
        }

        private void PoZmianieStanu(object nadawca, PropertyChangedEventArgs e)
        {
            // Any property change, whatever its name, triggers a full refresh.
            Odswiez();
        }

        private void PoZmianieListy(object nadawca, NotifyCollectionChangedEventArgs e)
        {
            Odswiez();
        }

        /// <summary>
        /// Rebuilds every element it touches from the current state, so running it several times in
        /// a row is harmless.
        /// </summary>
        private void Odswiez()
        {
            bool trwa = _stan.Trwa;
            Zaslona.Visibility = trwa ? Visibility.Visible : Visibility.Collapsed;
            // Synchronizuj.Trwa separates a server sync from a local load for the overlay text.
            TekstZaslony.Text = _stan.Synchronizuj.Trwa ? "Łączę się z serwerem licencji…" : "Wczytuję licencje…";

            // A message made only of whitespace counts as none, so the bar is hidden.
            bool jestKomunikat = !string.IsNullOrWhiteSpace(_stan.Komunikat);
            PasekKomunikatu.Visibility = jestKomunikat ? Visibility.Visible : Visibility.Collapsed;
            TekstKomunikatu.Text = _stan.Komunikat ?? string.Empty;
            PrzyciskPonow.Visibility = _stan.MoznaPonowic ? Visibility.Visible : Visibility.Collapsed;

            bool historia = _stan.PokazujeHistorie;
            // Both tabs are set from state, so the view follows the state even when Zakladka
            // changes elsewhere.
            ZakladkaAktywne.IsChecked = !historia;
            ZakladkaHistoria.IsChecked = historia;
            LicznikAktywnych.Text = _stan.Licencje.Count.ToString(CultureInfo.CurrentCulture);
            LicznikHistorii.Text = _stan.Historia.Count.ToString(CultureInfo.CurrentCulture);

            ListaLicencji.Visibility = historia ? Visibility.Collapsed : Visibility.Visible;
            PanelHistorii.Visibility = historia ? Visibility.Visible : Visibility.Collapsed;
            // Shown only on the active tab when the list is empty and there is no message. For
            // example, if an error message is set and the list is empty, only the message bar
            // appears.
            StanPusty.Visibility = !historia && _stan.PustaLista && !jestKomunikat ? Visibility.Visible : Visibility.Collapsed;
            // HistoriaPusta and TekstHistorii are mutually exclusive, and the choice depends only
            // on PustaHistoria, not on the tab.
            HistoriaPusta.Visibility = _stan.PustaHistoria ? Visibility.Visible : Visibility.Collapsed;
            TekstHistorii.Visibility = _stan.PustaHistoria ? Visibility.Collapsed : Visibility.Visible;
            TekstHistorii.Text = _stan.PodsumowanieHistorii;
            Podtytul.Text = _stan.Podsumowanie;
        }
    }
}
