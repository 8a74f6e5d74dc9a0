using System;
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Podstawy;
using ZensaLor.Ui.Wpf.Dialogi;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Ekran własnego konta użytkownika w dwóch odsłonach: <b>Moje dane</b> (własne pola
/// formularza) oraz <b>Pracownicy</b> (lista kont pracowniczych).
/// </summary>
public partial class EkranMojegoKonta : UserControl
{
    private readonly StanMojegoKonta _dane;
    private readonly StanKontPracowniczych? _konta;
    private readonly WidokMoichDanych _widokDanych;
    private readonly WidokKontPracowniczych? _widokKont;

    /// <summary>
    /// Tworzy ekran na podanym stanie danych konta. <paramref name="konta"/> to
    /// opcjonalne operacje kont pracowniczych (obecność włącza zakładkę Pracownicy).
    /// Domyślnie otwiera odsłonę <b>Moje dane</b>; <paramref name="naKontachPracowniczych"/>
    /// otwiera od razu listę pracowników.
    /// </summary>
    internal EkranMojegoKonta(StanMojegoKonta dane, OperacjeKontPracowniczych? konta,
        IOknoDialogow okno, bool naKontachPracowniczych = false)
    {
        _dane = dane ?? throw new ArgumentNullException(nameof(dane));
        // Only the staff state is kept; the busy overlay reads its Trwa flag alongside the
        // account's.
        _konta = konta?.Stan;
        InitializeComponent();

        _widokDanych = new WidokMoichDanych(dane, okno);
        if (konta != null)
        {
            _widokKont = new WidokKontPracowniczych(konta);
            _widokKont.PoproszonoOPracownika += (_, id) => PoproszonoOPracownika?.Invoke(this, id);
        }
        else
        {
            ZakladkaPracownicy.Visibility = Visibility.Collapsed;
        }

        // Runs after both views exist, because checking a tab calls Zakladka_Wybrana, which needs
        // them. Asking for the staff tab without staff operations opens Moje dane instead.
        if (naKontachPracowniczych && _widokKont != null)
            ZakladkaPracownicy.IsChecked = true;
        else
            ZakladkaDane.IsChecked = true;

        // Handlers are attached only while loaded, so the longer-lived states do not hold a
        // detached screen. Refreshing on load catches Trwa changes made while unloaded.
        Loaded += (_, _) =>
        {
            _dane.PropertyChanged += PoZmianieStanu;
            if (_konta != null) _konta.PropertyChanged += PoZmianieStanu;
            OdswiezZaslone();
        };
        Unloaded += (_, _) =>
        {
            _dane.PropertyChanged -= PoZmianieStanu;
            if (_konta != null) _konta.PropertyChanged -= PoZmianieStanu;
        };
    }

    /// <summary>
    /// Zgłoszono poproszenie o pracownika o danym identyfikatorze (zakładka Pracownicy).
    /// </summary>
    public event EventHandler<int>? PoproszonoOPracownika;

    /// <summary>
    /// Zgłoszono żądanie wylogowania (przycisk „Wyloguj”).
    /// </summary>
    public event EventHandler? PoproszonoOWylogowanie;

    /// <summary>
    /// Czy wybrana jest zakładka <b>Pracownicy</b>.
    /// </summary>
    public bool NaKontachPracowniczych => ZakladkaPracownicy.IsChecked == true;

    /// <summary>
    /// Zmieniono odsłonę ekranu (przełącznik zakładek albo <see cref="PokazZakladke"/>).
    /// </summary>
    public event EventHandler? ZmienionoZakladke;

    /// <summary>Stan własnego konta pokazywanego ekranem.</summary>
    internal StanMojegoKonta StanDanych => _dane;

    /// <summary>Widok kont pracowniczych (gdy dostępny).</summary>
    internal WidokKontPracowniczych? WidokKont => _widokKont;

    /// <summary>
    /// Otwiera ekran na wskazanej zakładce (gdy dostępna).
    /// </summary>
    public void PokazZakladke(bool kontaPracownicze)
    {
        if (kontaPracownicze && _widokKont != null)
            ZakladkaPracownicy.IsChecked = true;
        else
            ZakladkaDane.IsChecked = true;
    }

    private void PrzyciskWyloguj_Klik(object nadawca, RoutedEventArgs e) =>
        PoproszonoOWylogowanie?.Invoke(this, EventArgs.Empty);

    private void Zakladka_Wybrana(object nadawca, RoutedEventArgs e)
    {
        if (Zawartosc == null) return;
        // Falls back to the data view whenever no staff view exists.
        Zawartosc.Content = ZakladkaPracownicy.IsChecked == true && _widokKont != null
            ? (object)_widokKont
            : _widokDanych;
        // A newly chosen tab starts at the top, not at the previous tab's offset.
        Przewijanie.ScrollToTop();
        ZmienionoZakladke?.Invoke(this, EventArgs.Empty);
    }

    private void PoZmianieStanu(object? nadawca, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(StanMojegoKonta.Trwa)) return;
        // Changes can arrive off the UI thread; the overlay is only touched on the dispatcher
        // thread.
        if (!Dispatcher.CheckAccess()) Dispatcher.BeginInvoke(OdswiezZaslone);
        else OdswiezZaslone();
    }

    private void OdswiezZaslone()
    {
        // The overlay stays while either state is busy; a missing staff state counts as idle.
        var zajety = _dane.Trwa || (_konta?.Trwa ?? false);
        Zaslona.Visibility = zajety ? Visibility.Visible : Visibility.Collapsed;
    }
}
