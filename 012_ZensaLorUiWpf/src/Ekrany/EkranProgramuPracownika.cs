/*
 * Builds a WPF screen for an employee's licence state and rebuilds its whole content from a shared
 * state object. It rebuilds when that object reports a finished load or a change of its ribbon,
 * and shows a loading overlay while the state's Trwa flag is set. Event handlers are attached in
 * Loaded and detached in Unloaded, so they run only while the screen is loaded, and every Loaded
 * also rebuilds the content once. Przebuduj chooses between an error ribbon, an empty page, the
 * activated view, the no-licence view and the card list. Buttons call the state's commands, and
 * the refresh and re-check actions await a reload before showing a notice through the dialog
 * service.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Podstawy;
using ZensaLor.Ui.Wpf.Kontrolki;
using ZensaLor.Ui.Wpf.Dialogi;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>Ekran programu pracownika: wstazka konta, lista licencji i przyciski biznesowe.</summary>
internal sealed class EkranProgramuPracownika : UserControl
{
    /// <summary>
    /// Exposed through Stan; this screen only reads it and invokes its commands, never replacing
    /// it.
    /// </summary>
    private readonly StanProgramuPracownika _stan;
    private readonly IOknoDialogow _okno;
    private readonly IOtwieraczAdresu _otwieracz;
    /// <summary>
    /// Shares the single Grid cell with the scrolling content, so when visible it covers the
    /// content.
    /// </summary>
    private readonly Border _zaslona;
    /// <summary>
    /// The container that every rebuild clears and refills; it sits inside the scroll viewer made
    /// in the constructor.
    /// </summary>
    private readonly StackPanel _tresc = new();

    /// <summary>Tworzy ekran nad współdzielonym stanem i usługami okna.</summary>
    public EkranProgramuPracownika(StanProgramuPracownika stan, IOknoDialogow okno, IOtwieraczAdresu otwieracz)
    {
        // Null dependencies fail here rather than at the first event or click.
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        _okno = okno ?? throw new ArgumentNullException(nameof(okno));
        _otwieracz = otwieracz ?? throw new ArgumentNullException(nameof(otwieracz));

        // Zaslona zbudowana raz: zmienia sie tylko jej widocznosc wraz z Trwa.
        var ladowanie = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        ladowanie.Children.Add(new BusyIndicator());
        ladowanie.Children.Add(Budulec.Tekst("Sprawdzam licencje…", "Pridefen.Styl.TekstDrugi",
            margines: new Thickness(0, 12, 0, 0)));
        // Starts collapsed; the Loaded handler sets the real visibility from Trwa.
        _zaslona = new Border { Child = ladowanie, Visibility = Visibility.Collapsed };
        ((FrameworkElement)_zaslona).SetResourceReference(Border.BackgroundProperty, "Pridefen.Zaslona");

        // The overlay is added after the scroll viewer, so it draws on top of it in the shared
        // cell.
        Content = new Grid { Children = { Budulec.Przewijanie(_tresc), _zaslona } };

        // Subskrypcje w Loaded/Unloaded i pierwsze zbudowanie treści w Loaded;
        // przy ponownym wejściu na stronę lista znów się buduje.
        Loaded += (_, _) =>
        {
            _stan.Wczytano += PoWczytaniu;
            _stan.PropertyChanged += PoZmianieStanu;
            // Catches up with a load that started while the screen was unloaded and had no handler
            // attached.
            _zaslona.Visibility = _stan.Trwa ? Visibility.Visible : Visibility.Collapsed;
            Przebuduj();
        };
        Unloaded += (_, _) =>
        {
            // Detaches the same method groups attached in Loaded, so a later load is matched by
            // exactly one subscription.
            _stan.Wczytano -= PoWczytaniu;
            _stan.PropertyChanged -= PoZmianieStanu;
        };
    }

    /// <summary>Współdzielony stan ekranu.</summary>
    internal StanProgramuPracownika Stan => _stan;

    /// <summary>
    /// The event may be raised off the UI thread, so the rebuild goes through NaWatkuOkna.
    /// </summary>
    private void PoWczytaniu(object? nadawca, EventArgs e) => NaWatkuOkna(Przebuduj);

    private void PoZmianieStanu(object? nadawca, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only Trwa and Wstazka are handled here; every other property name is ignored.
        if (e.PropertyName == nameof(StanProgramuPracownika.Trwa))
        {
            NaWatkuOkna(() => _zaslona.Visibility = _stan.Trwa ? Visibility.Visible : Visibility.Collapsed);
        }
        else if (e.PropertyName == nameof(StanProgramuPracownika.Wstazka))
        {
            NaWatkuOkna(Przebuduj);
        }
    }

    private void NaWatkuOkna(Action praca)
    {
        // On the control's own dispatcher thread the work runs synchronously; from any other
        // thread it is queued with BeginInvoke and this method returns before it runs.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(praca);
            return;
        }
        praca();
    }

    /// <summary>Buduje widok aktualnego stanu od nowa.</summary>
    private void Przebuduj()
    {
        // Each rebuild starts empty, so the buttons and cards from the previous build are
        // discarded.
        _tresc.Children.Clear();
        // A load error takes priority over every view: only a blocked ribbon with the message and
        // a retry button is shown, and the retry executes Wczytaj with a null parameter.
        if (_stan.BladWczytania is { } blad)
        {
            Budulec.Dodaj(_tresc, 14, Budulec.Wstazka(StanPanelu.Zablokowana, "Nie udało się pobrać licencji", blad,
                Budulec.Przycisk("Spróbuj ponownie", "Pridefen.Styl.Przycisk",
                    () => _stan.Wczytaj.Execute(null), akcentowy: true)));
            return;
        }
        // Before the first completed load the page stays empty, while the overlay signals the
        // wait.
        if (!_stan.CzyWczytano)
        {
            return;
        }
        switch (_stan.Widok)
        {
            // The activated view needs an active card; if Widok is Wlasciwia but Aktywna is null,
            // the default branch shows the list instead.
            case WidokProgramuPracownika.Wlasciwia when _stan.Aktywna is { } aktywna:
                Aktywny(aktywna);
                break;
            case WidokProgramuPracownika.Instrukcja:
                BrakLicencji();
                break;
            default:
                Lista();
                break;
        }
    }

    /// <summary>Zwykły widok: lista programów z biznesowymi przyciskami.</summary>
    private void Lista()
    {
        // The ribbon is optional; the introduction and the cards are added either way.
        if (_stan.Wstazka is { } wstazka)
        {
            Budulec.Dodaj(_tresc, 14, Budulec.Wstazka(wstazka));
        }
        Budulec.Dodaj(_tresc, 14, Budulec.Tekst(_stan.Wstep, "Pridefen.Styl.TekstDrugi"));
        foreach (var karta in _stan.Karty)
        {
            Budulec.Dodaj(_tresc, 14, Karta(karta));
        }
    }

    /// <summary>Karta programu: tytuł, stan licencji, dostęp pracownika, aktywacja.</summary>
    private UIElement Karta(KartaLicencjiPracownika karta)
    {
        var pastylkaStanu = Budulec.Pastylka(karta.Stan, karta.EtykietaStanu);
        pastylkaStanu.Margin = new Thickness(0, 0, 6, 0);
        var pastylki = new WrapPanel
        {
            Children =
            {
                pastylkaStanu,
                Budulec.Pastylka(StanPanelu.Aktywna, "Dostęp pracownika"),
            },
        };
        // The right margin of 24 keeps the text clear of the activation button in the Auto-sized
        // second column.
        var lewa = new StackPanel { Margin = new Thickness(0, 0, 24, 0), Children = { pastylki } };
        lewa.Children.Add(Budulec.Tekst(karta.Tytul, "Pridefen.Styl.Naglowek3", margines: new Thickness(0, 8, 0, 0)));
        lewa.Children.Add(Budulec.Tekst(karta.Opis, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 4, 0, 0)));

        // Szeroka lewa kolumna wypycha przycisk do prawej krawedzi karty.
        var uklad = new Grid();
        uklad.ColumnDefinitions.Add(new ColumnDefinition());
        uklad.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        uklad.Children.Add(lewa);
        // The button is bound to the state's Aktywuj command with this card as the parameter, so
        // both CanExecute and Execute receive the card.
        if (karta.MoznaAktywowac)
        {
            var aktywuj = Budulec.Przycisk("Aktywuj ten komputer", "Pridefen.Styl.PrzyciskDuzy", akcentowy: true);
            aktywuj.Command = _stan.Aktywuj;
            aktywuj.CommandParameter = karta;
            Grid.SetColumn(aktywuj, 1);
            uklad.Children.Add(aktywuj);
        }
        return Budulec.Karta(uklad, new Thickness(20, 18, 20, 18));
    }

    /// <summary>Widok po aktywacji: wstążka, stan licencji i co program tu pokazuje.</summary>
    private void Aktywny(KartaLicencjiPracownika karta)
    {
        Budulec.Dodaj(_tresc, 14, Budulec.Wstazka(StanPanelu.Aktywna, "Ten komputer pracuje na Twoim stanowisku", _stan.TrescAktywnego));
        var pastylkaStanu = Budulec.Pastylka(karta.Stan, karta.EtykietaStanu);
        pastylkaStanu.Margin = new Thickness(0, 0, 6, 0);
        var pastylki = new WrapPanel
        {
            Children =
            {
                pastylkaStanu,
                Budulec.Pastylka(StanPanelu.Aktywna, "Dostęp pracownika"),
            },
        };
        var blok = new StackPanel();
        blok.Children.Add(pastylki);
        blok.Children.Add(Budulec.Tekst(karta.Tytul, "Pridefen.Styl.Naglowek2", margines: new Thickness(0, 8, 0, 0)));
        // The sentence is built from the company name and the licence's expiry value.
        blok.Children.Add(Budulec.Tekst(
            ZdaniaKontPracowniczych.LicencjaFirmyWaznaDo(_stan.NazwaFirmy, karta.Licencja.WaznaDo),
            "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 6, 0, 0)));
        var stanowiska = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        // The seat count comes from the licence object and sits beside a fixed
        // one-seat-per-licence note.
        var liczbaStanowisk = Budulec.Tekst(ZdaniaKontPracowniczych.StanowiskaLicencji(karta.Licencja),
            "Pridefen.Styl.TekstTrzeci");
        liczbaStanowisk.Margin = new Thickness(0, 0, 18, 0);
        stanowiska.Children.Add(liczbaStanowisk);
        stanowiska.Children.Add(Budulec.Tekst("Na jednej licencji masz jedno stanowisko", "Pridefen.Styl.TekstTrzeci"));
        blok.Children.Add(stanowiska);
        Budulec.Dodaj(_tresc, 14, Budulec.Karta(blok, new Thickness(20, 18, 20, 18)));
        var dlaPracownika = new StackPanel();
        dlaPracownika.Children.Add(Budulec.Tekst(_stan.OpisKomputera, "Pridefen.Styl.Tekst", true));
        dlaPracownika.Children.Add(Budulec.Tekst(_stan.OpisStanowiska, "Pridefen.Styl.TekstTrzeci",
            margines: new Thickness(0, 8, 0, 0)));
        var pomoc = new StackPanel();
        // The click hands OdswiezAsync to Nawigator.BezPrzewracaniaHosta instead of calling it
        // directly.
        pomoc.Children.Add(Budulec.Rzad(
            Budulec.Przycisk("Odśwież i synchronizuj", "Pridefen.Styl.Przycisk",
                () => Nawigator.BezPrzewracaniaHosta(OdswiezAsync), akcentowy: true),
            Budulec.Przycisk("Zgłoś błąd", "Pridefen.Styl.Przycisk",
                () => ZglosBlad(karta), akcentowy: true)));
        pomoc.Children.Add(Budulec.Tekst("Przedłużenie, dokupienie funkcji i zwalnianie stanowisk robi "
            + "właściciel konta firmy.", "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 12, 0, 0)));
        Budulec.Dodaj(_tresc, 14, Budulec.Uklad(
            Budulec.Panel("Ten komputer", dlaPracownika, null, Budulec.Pastylka(StanPanelu.Aktywna, "Twoje stanowisko")),
            Budulec.Panel("Co możesz zrobić", pomoc), 1.35));
    }

    /// <summary>Widok bez licencji: dla pracownika informacja i odświeżenie.</summary>
    private void BrakLicencji()
    {
        // With a ribbon present, the re-check button goes on the ribbon; otherwise the block below
        // adds it, so exactly one such button appears.
        if (_stan.Wstazka is { } wstazka)
        {
            Budulec.Dodaj(_tresc, 14, Budulec.Wstazka(wstazka,
                Budulec.Przycisk("Sprawdź ponownie", "Pridefen.Styl.Przycisk",
                    () => Nawigator.BezPrzewracaniaHosta(SprawdzPonownieAsync), akcentowy: true)));
        }
        var blok = new StackPanel();
        blok.Children.Add(Budulec.Tekst("Nie masz przypisanych licencji", "Pridefen.Styl.Naglowek3"));
        blok.Children.Add(Budulec.Tekst(ZdaniaKontPracowniczych.OpisBrakuLicencjiPracownika(_stan.NazwaFirmy),
            "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 6, 0, 0)));
        if (_stan.Wstazka is null)
        {
            var sprawdz = Budulec.Przycisk("Sprawdź ponownie", "Pridefen.Styl.Przycisk",
                () => Nawigator.BezPrzewracaniaHosta(SprawdzPonownieAsync), akcentowy: true);
            sprawdz.Margin = new Thickness(0, 12, 0, 0);
            blok.Children.Add(sprawdz);
        }
        Budulec.Dodaj(_tresc, 14, Budulec.Karta(blok));
    }

    /// <summary>Synchronizuje stan; bez błędu zostaje komunikat o zsynchronizowaniu.</summary>
    private async Task OdswiezAsync()
    {
        // ConfigureAwait(true) resumes on the captured context, so the state reads and the notice
        // after the reload run on the UI thread.
        await _stan.Wczytaj.WykonajAsync().ConfigureAwait(true);
        // The success notice appears only if the reload left no error and the view is still the
        // activated one.
        if (_stan.BladWczytania is null && _stan.Widok is WidokProgramuPracownika.Wlasciwia)
        {
            _okno.PokazUwage("Licencja zsynchronizowana.");
        }
    }

    /// <summary>Ponawia sprawdzanie; bez licencji informuje o tym samym.</summary>
    private async Task SprawdzPonownieAsync()
    {
        await _stan.Wczytaj.WykonajAsync().ConfigureAwait(true);
        // A reload that still ends on the instruction view gets a notice with udalo set to false;
        // any other outcome shows no notice here.
        if (_stan.Widok is WidokProgramuPracownika.Instrukcja)
        {
            _okno.PokazUwage("Sprawdzono. Nadal brak licencji na Twoim koncie.", udalo: false);
        }
    }

    /// <summary>Otwiera poczte z opisem bledu licencji.</summary>
    private void ZglosBlad(KartaLicencjiPracownika karta)
    {
        var temat = "Zgloszenie bledu: " + karta.Licencja.Nazwa + " (konto pracownika)";
        // Lines are joined with CRLF; a missing email is written as "(brak)", and the body ends
        // with an empty description heading for the user to fill in.
        var tresc = "Program: " + karta.Tytul
            + "\r\nLicencja nr: " + karta.Licencja.Id
            + "\r\nKomputer: " + _stan.OpisKomputera
            + "\r\nKonto pracownika: " + (_stan.Email ?? "(brak)")
            + "\r\n\r\nOpis bledu:\r\n";
        // Subject and body are reduced by TekstDlaPoczty.Ascii and then percent-encoded, so CRLF
        // becomes %0D%0A and spaces or ampersands cannot break the mailto query.
        var adres = "mailto:pomoc@wsparcie.example?subject=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(temat))
            + "&body=" + Uri.EscapeDataString(TekstDlaPoczty.Ascii(tresc));
        // If the opener reports failure, a notice gives the user the support address to write to
        // by hand.
        if (!_otwieracz.Otworz(adres))
        {
            _okno.PokazUwage("Nie udało się otworzyć programu pocztowego. Napisz na pomoc@wsparcie.example.",
                udalo: false);
        }
    }
}
