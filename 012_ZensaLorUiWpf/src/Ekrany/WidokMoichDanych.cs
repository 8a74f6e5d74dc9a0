/*
 * Shows an account screen with two cards: profile and company data, and a password change form.
 * Both cards read from and write to a shared StanMojegoKonta object. Edits in text and password
 * boxes are copied into that state straight away. The state's change events then refresh only the
 * parts of the view they affect. Handlers attach on Loaded and detach on Unloaded. The data card
 * is rebuilt whole each time, while the password card is built once and afterwards only refreshed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;
using ZensaLor.Ui.Wpf.Dialogi;
using ZensaLor.Ui.Wpf.Kontrolki;
using Klee = ZensaLor.Ui.Wpf.Kontrolki.Budulec;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>Ekran „Moje dane": dane profilu i firmy oraz zmiana hasła.</summary>
internal sealed class WidokMoichDanych : UserControl
{
    /// <summary>
    /// Shared state for the whole screen: the view reads field values from it at build time, writes
    /// edits back into it, and redraws parts of itself when its events fire.
    /// </summary>
    private readonly StanMojegoKonta _stan;
    private readonly IOknoDialogow _okno;

    /// <summary>
    /// The password boxes are fields, not created per build, so whatever the user has typed
    /// survives every refresh of the password card.
    /// </summary>
    private readonly PasswordBox _obecne = Klee.PoleHasla("Obecne hasło");
    private readonly PasswordBox _nowe = Klee.PoleHasla("Nowe hasło");
    private readonly PasswordBox _powtorz = Klee.PoleHasla("Powtórz nowe hasło");

    // Sloty komunikatów, żeby zmiana komunikatu nie odbudowywała całej karty.
    private readonly ContentControl _dane = new() { Focusable = false };
    private readonly ContentControl _haslo = new() { Focusable = false };
    /// <summary>
    /// This slot is moved into every freshly built data panel, so it has to be detached from the
    /// previous panel first (see ZbudujDane).
    /// </summary>
    private readonly ContentControl _wstazkaDanych = new() { Focusable = false };
    private readonly ContentControl _blokadaHasla = new() { Focusable = false };
    private readonly ContentControl _komunikatHasla = new() { Focusable = false };
    /// <summary>
    /// Texts under each password box; UstawPod puts either the field's error or its hint in them.
    /// </summary>
    private readonly TextBlock _podObecnym = Klee.Tekst(null, "Pridefen.Styl.Etykieta");
    private readonly TextBlock _podNowym = Klee.Tekst(null, "Pridefen.Styl.Etykieta");
    private readonly TextBlock _podPowtorzeniem = Klee.Tekst(null, "Pridefen.Styl.Etykieta");

    public WidokMoichDanych(StanMojegoKonta stan, IOknoDialogow okno)
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        _okno = okno ?? throw new ArgumentNullException(nameof(okno));

        // Password is not a dependency property, so it cannot be bound; text flows box to state
        // here, and the reverse is done by hand in PoZmianieStanu.
        _obecne.PasswordChanged += (_, _) => _stan.ObecneHaslo = _obecne.Password;
        _nowe.PasswordChanged += (_, _) => _stan.NoweHaslo = _nowe.Password;
        _powtorz.PasswordChanged += (_, _) => _stan.PowtorzHaslo = _powtorz.Password;

        Content = Klee.Uklad(_dane, _haslo, 1.35);

        // If the control is loaded again after an unload, the handlers re-attach and both cards
        // are built again. ZbudujHaslo then sees an existing card and only refreshes it.
        Loaded += (_, _) =>
        {
            _stan.PropertyChanged += PoZmianieStanu;
            _stan.Wczytano += PoWczytaniu;
            _stan.ZmienionoHaslo += PoZmianieHasla;
            ZbudujDane();
            ZbudujHaslo();
        };
        Unloaded += (_, _) =>
        {
            // Detaching here stops the state from keeping this view alive and from updating it
            // while it is off screen.
            _stan.PropertyChanged -= PoZmianieStanu;
            _stan.Wczytano -= PoWczytaniu;
            _stan.ZmienionoHaslo -= PoZmianieHasla;
            // Empties the boxes so typed passwords are not left in them after leaving the screen.
            _obecne.Clear();
            _nowe.Clear();
            _powtorz.Clear();
        };
    }

    /// <summary>
    /// A full rebuild is needed because field values are copied into new text boxes only while the
    /// card is being built.
    /// </summary>
    private void PoWczytaniu(object? nadawca, EventArgs e) => ZbudujDane();

    private void PoZmianieHasla(object? nadawca, string zdanie) => _okno.PokazUwage(zdanie, true);

    private void PoZmianieStanu(object? nadawca, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // When the state empties a password, the box is cleared to match. The Length check
            // skips the case where the user emptied the box: the box is already empty, so Clear
            // would only raise PasswordChanged again for nothing.
            case nameof(StanMojegoKonta.ObecneHaslo) when _stan.ObecneHaslo.Length == 0 && _obecne.Password.Length > 0:
                _obecne.Clear(); break;
            case nameof(StanMojegoKonta.NoweHaslo) when _stan.NoweHaslo.Length == 0 && _nowe.Password.Length > 0:
                _nowe.Clear(); break;
            case nameof(StanMojegoKonta.PowtorzHaslo) when _stan.PowtorzHaslo.Length == 0 && _powtorz.Password.Length > 0:
                _powtorz.Clear(); break;
            // Errors and messages only change the slot contents and under-texts. The boxes are
            // never replaced, so focus and typed text stay put.
            case nameof(StanMojegoKonta.BlokadaHasla):
            case nameof(StanMojegoKonta.BladObecnegoHasla):
            case nameof(StanMojegoKonta.BladNowegoHasla):
            case nameof(StanMojegoKonta.BladPowtorzenia):
            case nameof(StanMojegoKonta.KomunikatHasla):
                OdswiezHaslo();
                break;
            case nameof(StanMojegoKonta.KomunikatDanych):
            case nameof(StanMojegoKonta.Zapisano):
                OdswiezWstazkeDanych();
                break;
            // A load error decides between the form and the error ribbon, so the whole card is
            // rebuilt.
            case nameof(StanMojegoKonta.BladWczytania):
                ZbudujDane();
                break;
            default: break;
        }
    }

    // ---------------------------------------------------------------- dane

    private void ZbudujDane()
    {
        // Each call builds a new panel; the old one is dropped when _dane.Content is replaced.
        var srodek = new StackPanel();

        // Gdy wczytanie danych się nie udało, zamiast pustych pól do edycji pokazujemy błąd z ponowieniem.
        var blad = _stan.BladWczytania;
        // The error view appears only when there is no data at all. If a reload fails after data
        // was loaded once, the form stays with the old values.
        if (blad is not null && _stan.Dane is null)
        {
            // On success, the retry raises Wczytano, which rebuilds the card through PoWczytaniu.
            var ponow = Klee.Przycisk("Spróbuj ponownie", "Pridefen.Styl.Przycisk", () => _stan.Wczytaj.Execute(null));
            Klee.Dodaj(srodek, 14, Klee.Wstazka(StanPanelu.Zablokowana, "Nie udało się wczytać danych konta", blad, ponow));
            _dane.Content = Klee.Panel("Dane konta", srodek);
            return;
        }

        // Wstążka komunikatu zapisu jest pierwszym dzieckiem srodka.
        if (_wstazkaDanych.Parent is Panel rodzic)
        {
            // A WPF element can have only one logical parent, so adding the slot while it still
            // sits in the previous panel would throw.
            rodzic.Children.Remove(_wstazkaDanych);
        }
        // The slot itself has no spacing. The bottom margin of 14 sits on the ribbon set by
        // OdswiezWstazkeDanych, so a collapsed slot leaves no gap.
        _wstazkaDanych.Margin = new Thickness();
        srodek.Children.Add(_wstazkaDanych);
        OdswiezWstazkeDanych();

        // Dane profilu: e-mail jest loginem i nie jest edytowalny.
        var email = Klee.PoleTekstu(_stan.Email, tylkoOdczyt: true, nazwaDostepnosci: "Adres e-mail (login)");
        // Every keystroke goes straight into the state; nothing is sent until the save command
        // runs.
        var imie = Pole(_stan.Imie, v => _stan.Imie = v, "Imię");
        var nazwisko = Pole(_stan.Nazwisko, v => _stan.Nazwisko = v, "Nazwisko");
        var telefon = Pole(_stan.Telefon, v => _stan.Telefon = v, "Telefon");
        telefon.ToolTip = "Opcjonalnie";

        Klee.Dodaj(srodek, 14,
            Klee.Formularz((Klee.Pole("Adres e-mail (login)", email,
                    pod: "Zmienia obsługa Pridefen, po potwierdzeniu nowego adresu: pomoc@pridefen.example."), true),
                (Klee.Pole("Imię", imie), false),
                (Klee.Pole("Nazwisko", nazwisko), false),
                (Klee.Pole("Telefon", telefon), true)));

        // When company data is not editable and no data has loaded yet (before the first load,
        // with no error), no company section is shown at all.
        if (_stan.DaneFirmyEdytowalne)
        {
            Klee.Dodaj(srodek, 14, Klee.Etykieta("Firma", new Thickness(0, 4, 0, 0)));
            Klee.Dodaj(srodek, 14,
                Klee.Formularz((Klee.Pole("Nazwa firmy", Pole(_stan.NazwaFirmy, v => _stan.NazwaFirmy = v, "Nazwa firmy")), true),
                    (Klee.Pole("NIP", Klee.PoleTekstu(_stan.Nip, tylkoOdczyt: true, nazwaDostepnosci: "NIP"),
                        pod: "Wyznacza firmę licencji i faktur. Zmienia obsługa."), false),
                    (Klee.Pole("Kraj", Pole(_stan.Kraj, v => _stan.Kraj = v, "Kraj")), false),
                    (Klee.Pole("Adres", Pole(_stan.Adres, v => _stan.Adres = v, "Adres")), true),
                    (Klee.Pole("Kod pocztowy", Pole(_stan.KodPocztowy, v => _stan.KodPocztowy = v, "Kod pocztowy")), false),
                    (Klee.Pole("Miasto", Pole(_stan.Miasto, v => _stan.Miasto = v, "Miasto")), false)));
        }
        else if (_stan.Dane is not null)
        {
            // Dane firmy tylko do odczytu, w ramce.
            var blokFirmy = new StackPanel();
            Klee.Dodaj(blokFirmy, 6, Klee.Etykieta("Twoja firma"));
            Klee.Dodaj(blokFirmy, 6, Klee.Tekst(_stan.NazwaFirmy, "Pridefen.Styl.Tekst", pogrubiony: true));
            // A description that is null or whitespace only is left out; the ! is safe after this
            // check.
            if (!string.IsNullOrWhiteSpace(_stan.OpisFirmy))
            {
                Klee.Dodaj(blokFirmy, 6, Klee.Tekst(_stan.OpisFirmy!, "Pridefen.Styl.TekstDrugi"));
            }

            Klee.Dodaj(blokFirmy, 6, Klee.Tekst(
                "Dane firmy zmienia tylko właściciel konta firmy. Ty zmieniasz swoje imię, nazwisko, telefon i hasło.",
                "Pridefen.Styl.TekstTrzeci"));
            // The colours come from resource references, so the frame follows theme resources if
            // they are swapped at run time.
            var ramka = new Border { Padding = new Thickness(10, 8, 10, 8), BorderThickness = new Thickness(1), Child = blokFirmy };
            ramka.SetResourceReference(Border.BackgroundProperty, "Pridefen.Papier2");
            ramka.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");
            ramka.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Male");
            Klee.Dodaj(srodek, 14, ramka);
        }

        var zapisz = Klee.Przycisk("Zapisz zmiany", "Pridefen.Styl.PrzyciskGlowny");
        // The command's CanExecute decides whether the button is enabled.
        zapisz.Command = _stan.Zapisz;
        Klee.Dodaj(srodek, 14, Klee.Rzad(zapisz));

        _dane.Content = Klee.Panel("Dane konta", srodek);
    }

    private void OdswiezWstazkeDanych()
    {
        // A null message hides the slot entirely. Otherwise Zapisano picks both the ribbon style
        // and its title, success or failure.
        var komunikat = _stan.KomunikatDanych;
        if (komunikat is null)
        {
            _wstazkaDanych.Content = null;
            _wstazkaDanych.Visibility = Visibility.Collapsed;
            return;
        }

        var kolor = _stan.Zapisano ? StanPanelu.Aktywna : StanPanelu.Zablokowana;
        var nazwa = _stan.Zapisano ? "Zapisano zmiany" : "Nie zapisano zmian";
        var wstazka = Klee.Wstazka(kolor, nazwa, komunikat);
        wstazka.Margin = new Thickness(0, 0, 0, 14);
        _wstazkaDanych.Content = wstazka;
        _wstazkaDanych.Visibility = Visibility.Visible;
    }

    // ---------------------------------------------------------------- hasło

    private void ZbudujHaslo()
    {
        // After the first build, later calls only refresh. The boxes and under-texts are
        // single-parent fields that would otherwise need detaching from the old card.
        if (_haslo.Content is not null)
        {
            OdswiezHaslo();
            return;
        }

        var srodek = new StackPanel();

        // _blokadaHasla and _komunikatHasla keep fixed positions in the card; OdswiezHaslo fills
        // or collapses them.
        Klee.Dodaj(srodek, 14,
            _blokadaHasla,
            PoleHasla("Obecne hasło", _obecne, _podObecnym),
            PoleHasla("Nowe hasło", _nowe, _podNowym),
            PoleHasla("Powtórz nowe hasło", _powtorz, _podPowtorzeniem),
            Klee.Uwaga("Po zmianie wylogujemy Cię na innych komputerach. Ten zostaje zalogowany. Wyślemy e-mail o zmianie hasła z drogą „to nie ja”."),
            _komunikatHasla);

        var zmien = Klee.Przycisk("Zmień hasło", "Pridefen.Styl.PrzyciskGlowny");
        zmien.Command = _stan.ZmienHaslo;
        Klee.Dodaj(srodek, 14, Klee.Rzad(zmien));

        _haslo.Content = Klee.Panel("Zmiana hasła", srodek);
        OdswiezHaslo();
    }

    private void OdswiezHaslo()
    {
        UstawPod(_obecne, _podObecnym, _stan.BladObecnegoHasla);
        // Only the new password field has a hint. The other two show nothing while they have no
        // error.
        UstawPod(_nowe, _podNowym, _stan.BladNowegoHasla, "Co najmniej 12 znaków, inne niż obecne i niż adres e-mail.");
        UstawPod(_powtorz, _podPowtorzeniem, _stan.BladPowtorzenia);

        // Content and Visibility are both derived from the same property, so an empty slot is
        // always also collapsed.
        _blokadaHasla.Content = _stan.BlokadaHasla is { } b ? Klee.Wstazka(b) : null;
        _blokadaHasla.Visibility = _stan.BlokadaHasla is null ? Visibility.Collapsed : Visibility.Visible;

        _komunikatHasla.Content = _stan.KomunikatHasla is { } k ? Klee.Uwaga(k, RodzajUwagi.Alarm) : null;
        _komunikatHasla.Visibility = _stan.KomunikatHasla is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private static void UstawPod(PasswordBox pole, TextBlock pod, string? blad, string? podpowiedz = null)
    {
        // Marks the box itself as being in error, separate from the text below it.
        StanPola.SetBlad(pole, blad is not null);
        // Example: the new password field with no error shows the hint. The current password field
        // with no error gets an empty string and is collapsed below.
        pod.Text = blad ?? podpowiedz ?? string.Empty;
        pod.Visibility = string.IsNullOrEmpty(pod.Text) ? Visibility.Collapsed : Visibility.Visible;
        // Errors appear semibold and in the alarm colour; hints appear in normal weight and the
        // quieter ink colour.
        pod.FontWeight = blad is null ? FontWeights.Normal : FontWeights.SemiBold;
        if (blad is null)
        {
            pod.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Atrament3");
        }
        else
        {
            pod.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Alarm");
        }
    }

    private static UIElement PoleHasla(string etykieta, PasswordBox pole, TextBlock pod)
    {
        var panel = new StackPanel();
        panel.Children.Add(Klee.Etykieta(etykieta));
        panel.Children.Add(pole);
        // The margin is set on a shared TextBlock, and this runs only once per box because the
        // password card is built once.
        pod.Margin = new Thickness(0, 5, 0, 0);
        panel.Children.Add(pod);
        return panel;
    }

    /// <summary>
    /// The value is copied once. Later state changes to this property do not reach the box until
    /// ZbudujDane runs again.
    /// </summary>
    private static TextBox Pole(string? wartosc, Action<string> zmiana, string nazwa)
    {
        var pole = Klee.PoleTekstu(wartosc, tylkoOdczyt: false, nazwaDostepnosci: nazwa);
        // The edit is sent back through the setter passed in, so this one helper serves every
        // editable field.
        pole.TextChanged += (_, _) => zmiana(pole.Text);
        return pole;
    }
}
