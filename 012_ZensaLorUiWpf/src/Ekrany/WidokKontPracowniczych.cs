/*
 * Builds a WPF screen that lists employee accounts, reading everything from the state object held
 * by the operations instance. The whole visual tree is rebuilt from scratch on first load and each
 * time that state raises Wczytano. Przebuduj shows one of four things: an error ribbon, nothing,
 * an empty-list card, or a header followed by one row per employee. Element creation is delegated
 * to Budulec helpers. Row buttons either forward to async operations or raise
 * PoproszonoOPracownika with the employee's id so the host can react.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Konta pracownicze to osobny mechanizm od użytkowników firmy z macierzystego
/// programu. Pracownik działa na licencji firmy i nie widzi klucza.
/// </summary>
internal sealed class WidokKontPracowniczych : UserControl
{
    /// <summary>
    /// Source of all displayed data (through Stan) and the target of every command: invite, resend
    /// and restore.
    /// </summary>
    private readonly OperacjeKontPracowniczych _operacje;
    /// <summary>
    /// The single root panel. Each rebuild clears and refills its children, so no element built
    /// here survives the next rebuild.
    /// </summary>
    private readonly StackPanel _tresc = new();

    public WidokKontPracowniczych(OperacjeKontPracowniczych operacje)
    {
        _operacje = operacje ?? throw new ArgumentNullException(nameof(operacje));

        Content = _tresc;
        // Subscribing in Loaded and unsubscribing in Unloaded keeps the state object from holding
        // a reference to this view once it leaves the tree. The immediate Przebuduj renders
        // whatever the state already holds when the view appears.
        Loaded += (_, _) =>
        {
            Stan.Wczytano += PoWczytaniu;
            Przebuduj();
        };
        // Loaded and Unloaded can each fire more than once in WPF. Pairing add and remove this way
        // keeps at most one live subscription per load.
        Unloaded += (_, _) => Stan.Wczytano -= PoWczytaniu;
    }

    /// <summary>
    /// Zgłaszane po kliknięciu „Szczegóły” przy pracowniku, z jego identyfikatorem.
    /// </summary>
    public event EventHandler<int>? PoproszonoOPracownika;

    private StanKontPracowniczych Stan => _operacje.Stan;

    internal OperacjeKontPracowniczych Operacje => _operacje;

    /// <summary>
    /// Starts an invitation directly, without the Nawigator.BezPrzewracaniaHosta wrapper that the
    /// buttons use, so the caller receives and handles the returned task.
    /// </summary>
    internal Task ZaprosAsync() => _operacje.ZaprosAsync();

    private void PoWczytaniu(object? nadawca, EventArgs e)
    {
        // Wczytano may arrive off the UI thread, and touching _tresc there would throw. The
        // rebuild is therefore queued on the dispatcher and this call returns without waiting.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(Przebuduj);
            return;
        }

        Przebuduj();
    }

    private void Przebuduj()
    {
        _tresc.Children.Clear();

        // The error ribbon appears only when loading failed and nothing has been loaded. If data
        // is already loaded, a later error falls through and that data is rendered instead.
        if (Stan.BladWczytania is not null && !Stan.CzyWczytano)
        {
            _tresc.Children.Add(Budulec.Wstazka(StanPanelu.Zablokowana, "Nie udało się wczytać kont pracowniczych",
                Stan.BladWczytania,
                Budulec.Przycisk("Spróbuj ponownie", "Pridefen.Styl.Przycisk", () => Stan.Wczytaj.Execute(null))));
            return;
        }

        // Still loading with no error yet: the panel is left empty.
        if (!Stan.CzyWczytano)
        {
            return;
        }

        // The header is added for both the empty and the non-empty case, with 14 passed to
        // Budulec.Dodaj each time.
        Budulec.Dodaj(_tresc, 14, Glowa());

        // Returning here skips the limit ribbon, so that ribbon is never shown for an empty list.
        if (Stan.Pusto)
        {
            Budulec.Dodaj(_tresc, 14, PustaLista());
            return;
        }

        // The limit warning sits above the list; the list itself is still rendered.
        if (Stan.LimitWykorzystany)
        {
            Budulec.Dodaj(_tresc, 14, Budulec.Wstazka(StanPanelu.Ostrzezenie, "Wykorzystany limit kont pracowniczych",
                ZdaniaKontPracowniczych.TrescWstazkiLimitu(Stan.Limit)));
        }

        var lista = new StackPanel();
        foreach (var pracownik in Stan.Pracownicy)
        {
            // Separators go only between rows. Three employees give row, line, row, line, row:
            // five children.
            if (lista.Children!.Count > 0)
            {
                lista.Children.Add(Budulec.Kreska());
            }

            lista.Children.Add(Wiersz(pracownik));
        }

        lista.Margin = new Thickness(0);
        var panel = Budulec.Panel("Pracownicy", lista,
            "Właściciel widzi imię, nazwisko, e-mail, stan i licencje. Telefonu i danych logowania nie.");
        lista.Margin = new Thickness(0);
        Budulec.Dodaj(_tresc, 14, panel);
    }

    private UIElement Glowa()
    {
        var tresc = new StackPanel { Margin = new Thickness(0, 0, 24, 0) };
        tresc.Children.Add(Budulec.Tekst("Konta pracownicze", "Pridefen.Styl.Naglowek2"));
        tresc.Children.Add(Budulec.Tekst(
            "Pracownik loguje się w programie swoim e-mailem i hasłem, a stanowisko aktywuje na licencji firmy. " +
            "Klucza licencji nie widzi. Licencje, faktury i stanowiska zostają przy Twoim koncie.",
            "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 6, 0, 0)).Tuz(d => d.MaxWidth = 620));

        // The counter must be a panel, because the action row is appended to its Children below.
        var licznik = Budulec.Licznik("Konta pracownicze", Stan.Licznik, Stan.Uzyte, Stan.Limit, Stan.OpisLimitu);
        licznik.MaxWidth = 420;

        // When the limit is reached, the button is disabled (last argument false) and given the
        // limit text. KomunikatLimitu is also placed beside it in the same row.
        var blokuj = Stan.LimitWykorzystany;
        var zapros = Budulec.Przycisk("Zaproś pracownika", "Pridefen.Styl.PrzyciskGlowny",
            () => Nawigator.BezPrzewracaniaHosta(_operacje.ZaprosAsync), blokuj ? "Wykorzystany limit kont pracowniczych" : null, !blokuj);
        var akcja = blokuj ? Budulec.Rzad(zapros, KomunikatLimitu()) : Budulec.Rzad(zapros);
        akcja.Margin = new Thickness(0, 6, 0, 0);
        licznik.Children!.Add(akcja);

        // The first column takes the remaining width for the text; the second sizes itself to the
        // counter.
        var uklad = new Grid();
        uklad.ColumnDefinitions.Add(new ColumnDefinition());
        uklad.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        tresc.VerticalAlignment = VerticalAlignment.Center;
        uklad.Children!.Add(tresc);
        Grid.SetColumn(licznik, 1);
        uklad.Children.Add(licznik);
        return Budulec.Karta(uklad);
    }

    private static TextBlock KomunikatLimitu() => Budulec.Tekst("Limit wykorzystany, zaproszenie niedostępne.",
        "Pridefen.Styl.TekstTrzeci")
        .Tuz(d =>
        {
            // A resource reference, unlike a fixed brush, follows later changes to the resource.
            // Theme switches therefore recolour the text.
            d.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Ostrzezenie");
            d.VerticalAlignment = VerticalAlignment.Center;
        });

    private UIElement PustaLista()
    {
        var tresc = new StackPanel { Margin = new Thickness(0, 0, 24, 0) };
        tresc.Children.Add(Budulec.Tekst("Nie masz jeszcze kont pracowniczych", "Pridefen.Styl.Naglowek3"));
        tresc.Children.Add(Budulec.Tekst(
            "Zaproś osoby, które pracują w programie na Twoich licencjach. Każda dostanie własne logowanie, a " +
            "Ty widzisz, kto zajmuje które stanowisko.",
            "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 6, 0, 0)));
        // This button is disabled when the limit is reached, but unlike the header button it gets
        // no reason text.
        var zapros = Budulec.Przycisk("Zaproś pracownika", "Pridefen.Styl.PrzyciskGlowny",
            () => Nawigator.BezPrzewracaniaHosta(_operacje.ZaprosAsync), null, !Stan.LimitWykorzystany);
        zapros.SetResourceReference(MinHeightProperty, "Pridefen.Wysokosc.PrzyciskDuzy");
        zapros.SetResourceReference(Control.FontSizeProperty, "Pridefen.Rozmiar.Wiekszy");
        zapros.Padding = new Thickness(20, 9, 20, 9);
        zapros.Margin = new Thickness(0, 14, 0, 0);
        tresc.Children.Add(zapros);

        var kroki = new StackPanel();
        kroki.Children.Add(Budulec.Etykieta("Jak to działa"));
        // Steps are numbered from 1. The first gets a top margin of 10 and the rest 6, so three
        // steps give "1." at 10, then "2." and "3." at 6.
        var numer = 0;
        foreach (var krok in ZdaniaKontPracowniczych.KrokiPustejListy)
        {
            numer++;
            var wiersz = new Grid { Margin = new Thickness(0, numer == 1 ? 10 : 6, 0, 0) };
            wiersz.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            wiersz.ColumnDefinitions.Add(new ColumnDefinition());
            wiersz.Children!.Add(Budulec.Tekst(numer + ".", "Pridefen.Styl.TekstDrugi"));
            // Each step is a 20-unit column for the number and a star column for the text, so
            // wrapped lines stay aligned past the number.
            var opis = Budulec.Tekst(krok, "Pridefen.Styl.TekstDrugi").Tuz(d => d.FontSize = 13);
            Grid.SetColumn(opis, 1);
            wiersz.Children.Add(opis);
            kroki.Children!.Add(wiersz);
        }

        var uklad = Budulec.Uklad(tresc, kroki, 1);
        tresc.VerticalAlignment = VerticalAlignment.Center;
        kroki.VerticalAlignment = VerticalAlignment.Center;
        return Budulec.Karta(uklad, new Thickness(28));
    }

    private UIElement Wiersz(WierszPracownika pracownik)
    {
        var tresc = new StackPanel { Margin = new Thickness(0, 0, 18, 0) };
        tresc.Children.Add(Budulec.Tekst(pracownik.Nazwa, "Pridefen.Styl.Tekst", true));
        tresc.Children.Add(Budulec.Tekst(pracownik.Email, "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 3, 0, 0)));
        var pastylka = Budulec.Pastylka(pracownik.StanPastylki, pracownik.EtykietaPastylki);
        pastylka.Margin = new Thickness(0, 7, 0, 0);
        tresc.Children.Add(pastylka);

        var dostepy = new StackPanel { Margin = new Thickness(0, 0, 18, 0) };
        dostepy.Children.Add(Budulec.Etykieta("Dostęp do programów i stanowiska"));
        // Shown only for an empty collection; the loop below then adds nothing.
        if (pracownik.Dostepy.Count == 0)
        {
            dostepy.Children.Add(Budulec.Tekst("Bez dostępu do programów", "Pridefen.Styl.TekstTrzeci",
                margines: new Thickness(0, 6, 0, 0)));
        }

        foreach (var dostep in pracownik.Dostepy)
        {
            var wiersz = new Grid { Margin = new Thickness(0, 6, 0, 0) };
            wiersz.ColumnDefinitions.Add(new ColumnDefinition());
            wiersz.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
            var program = Budulec.Tekst(dostep.Program, "Pridefen.Styl.Tekst").Tuz(d =>
            {
                d.FontWeight = FontWeights.SemiBold;
                d.FontSize = 13;
                d.Margin = new Thickness(0, 0, 14, 0);
            });
            wiersz.Children!.Add(program);
            // The style depends on BezStanowiska. The null-conditional check means a missing
            // Stanowisko never gets the warning colour.
            var stanowisko = Budulec.Tekst(dostep.OpisStanowiska, dostep.BezStanowiska ? "Pridefen.Styl.TekstTrzeci" : "Pridefen.Styl.TekstDrugi")
                .Tuz(d =>
                {
                    d.FontSize = 13;
                    if (dostep.Stanowisko?.CzekaNaPridefen == true)
                    {
                        d.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Ostrzezenie");
                    }
                });
            Grid.SetColumn(stanowisko, 1);
            wiersz.Children.Add(stanowisko);
            dostepy.Children!.Add(wiersz);
        }

        var akcje = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        // Gives every action button the same margin. Left and bottom spacing keeps buttons apart
        // when the WrapPanel moves them onto a new line.
        void dodaj(Button przycisk)
        {
            przycisk.Margin = new Thickness(8, 0, 0, 8);
            akcje.Children!.Add(przycisk);
        }

        // Buttons appear in a fixed order: resend, restore, then details. Details is added
        // unconditionally.
        if (pracownik.MoznaPonowicZaproszenie)
        {
            dodaj(Budulec.Przycisk("Wyślij ponownie", pracownik.PonowienieGlowne ? "Pridefen.Styl.PrzyciskMalyGlowny" : "Pridefen.Styl.PrzyciskMaly",
                () => Nawigator.BezPrzewracaniaHosta(() => _operacje.PonowAsync(pracownik))));
        }

        if (pracownik.MoznaPrzywrocic)
        {
            dodaj(Budulec.Przycisk("Przywróć dostęp", "Pridefen.Styl.PrzyciskMaly",
                () => Nawigator.BezPrzewracaniaHosta(() => _operacje.PrzywrocAsync(pracownik))));
        }

        dodaj(Budulec.Przycisk("Szczegóły", "Pridefen.Styl.PrzyciskMaly", () => PoproszonoOPracownika?.Invoke(this, pracownik.Id)));

        // A suspended employee dims only the name (child 0) and the access column. The email,
        // status pill and buttons keep full opacity.
        if (pracownik.Wstrzymany)
        {
            tresc.Children[0].Opacity = 0.7;
            dostepy.Opacity = 0.7;
        }

        var uklad = new Grid { Margin = new Thickness(16, 14, 16, 14) };
        // Name column 1.1* with a 200 minimum, access column 1.7*, and a fixed 240 for buttons. At
        // 1000 units of width, 760 is shared 1.1:1.7, about 299 and 461.
        uklad.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star), MinWidth = 200 });
        uklad.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.7, GridUnitType.Star) });
        uklad.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
        uklad.Children!.Add(tresc);
        Grid.SetColumn(dostepy, 1);
        uklad.Children.Add(dostepy);
        Grid.SetColumn(akcje, 2);
        uklad.Children.Add(akcje);
        // Screen readers announce the row as the name, a comma, then the pill label, since the
        // Grid has no text of its own.
        AutomationProperties.SetName(uklad, pracownik.Nazwa + ", " + pracownik.EtykietaPastylki);
        return uklad;
    }
}
