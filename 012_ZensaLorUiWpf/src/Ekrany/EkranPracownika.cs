/*
 * Builds the WPF screen for one employee account: a header card, a suspension ribbon when the
 * account is suspended, and side-by-side panels for program access and account actions. Everything
 * is rebuilt from `Stan` on load and again each time `Stan.Wczytano` fires. The handler is
 * attached on `Loaded` and detached on `Unloaded`. If the account is missing after data has
 * arrived, the screen raises `Zniknal` instead of drawing. Each button hands its work to an async
 * method on `_operacje`, run through `Nawigator.BezPrzewracaniaHosta`.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Ekran jednego konta pracownika: karta konta, dostęp do programów i działania na koncie.
/// </summary>
internal sealed class EkranPracownika : UserControl
{
    /// <summary>
    /// Source of both the state that is read (`Stan`) and the async actions the buttons start.
    /// </summary>
    private readonly OperacjeKontPracowniczych _operacje;
    /// <summary>
    /// Every lookup in `Stan` goes through this id, so the screen always shows the same account
    /// even after the data is reloaded.
    /// </summary>
    private readonly int _idKonta;
    /// <summary>
    /// Used only in the card's "company account" line. It is not checked for null.
    /// </summary>
    private readonly string _nazwaFirmy;
    /// <summary>
    /// A single container that `Przebuduj` empties and refills. It is created once, so the scroll
    /// wrapper set in the constructor stays valid across rebuilds.
    /// </summary>
    private readonly StackPanel _tresc = new();

    public EkranPracownika(OperacjeKontPracowniczych operacje, int idKonta, string nazwaFirmy)
    {
        // Only `operacje` is null-checked, because every state read and every action goes through
        // it.
        _operacje = operacje ?? throw new ArgumentNullException(nameof(operacje));
        _idKonta = idKonta;
        _nazwaFirmy = nazwaFirmy;

        // The scroll wrapper is set once here. Later rebuilds change only `_tresc`'s children.
        Content = Budulec.Przewijanie(_tresc);

        // The handler is attached on load rather than in the constructor. A screen that is created
        // but never shown therefore does not receive reload events. The immediate `Przebuduj`
        // draws whatever `Stan` already holds.
        Loaded += (_, _) =>
        {
            Stan.Wczytano += PoWczytaniu;
            Przebuduj();
        };
        // Detaching on unload keeps `Stan` from holding a reference to a screen that is no longer
        // shown. If the control is loaded again, `Loaded` attaches the handler again.
        Unloaded += (_, _) => Stan.Wczytano -= PoWczytaniu;
    }

    /// <summary>
    /// Zgłaszane, gdy po wczytaniu danych konta pracownika już nie ma.
    /// </summary>
    public event EventHandler? Zniknal;

    public int IdKonta => _idKonta;

    /// <summary>
    /// Falls back to the literal "Pracownik" while the account is not found, for example before the
    /// first load has completed.
    /// </summary>
    public string Nazwa => Stan.Pracownik(_idKonta)?.Nazwa ?? "Pracownik";

    private StanKontPracowniczych Stan => _operacje.Stan;

    internal OperacjeKontPracowniczych Operacje => _operacje;

    /// <summary>
    /// `Wczytano` may be raised off the UI thread. In that case the rebuild is queued on this
    /// control's dispatcher, because building controls needs the UI thread.
    /// </summary>
    private void PoWczytaniu(object? nadawca, EventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(Przebuduj);
            return;
        }

        Przebuduj();
    }

    private void Przebuduj()
    {
        // The old content is cleared first. This way the missing-account path below leaves an
        // empty screen rather than stale data.
        _tresc.Children.Clear();

        var pracownik = Stan.Pracownik(_idKonta);
        if (pracownik is null)
        {
            // Zanim dane przyszły, brak konta nie znaczy, że zniknęło.
            if (Stan.CzyWczytano)
            {
                // The screen only raises the event; it does not remove itself. Reacting is left to
                // the subscriber.
                Zniknal?.Invoke(this, EventArgs.Empty);
            }

            return;
        }

        // The panels are added in order card, optional ribbon, then layout, each with 14 spacing.
        Budulec.Dodaj(_tresc, 14, Karta(pracownik));

        if (pracownik.Wstrzymany)
        {
            var (tytul, szczegol) = ZdaniaKontPracowniczych.WstazkaWstrzymania(pracownik);
            Budulec.Dodaj(_tresc, 14,
                Budulec.Wstazka(StanPanelu.Ostrzezenie, tytul, szczegol));
        }

        // Programy i konto ułożone obok siebie.
        Budulec.Dodaj(_tresc, 14,
            Budulec.Uklad(Programy(pracownik), Konto(pracownik), 1.35));
    }

    /// <summary>
    /// The card puts the status pill, name, email and company line in a stretching left column. An
    /// optional action button sits in an auto-width right column.
    /// </summary>
    private UIElement Karta(WierszPracownika pracownik)
    {
        var lewa = new StackPanel { Margin = new Thickness(0, 0, 24, 0) };
        lewa.Children.Add(Budulec.Pastylka(pracownik.StanPastylki, pracownik.EtykietaPastylki));
        lewa.Children.Add(Budulec.Tekst(pracownik.Nazwa, "Pridefen.Styl.Naglowek2", margines: new Thickness(0, 8, 0, 0)));
        lewa.Children.Add(Budulec.Tekst(pracownik.Email, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 4, 0, 0)));

        var cecha = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        var firma = Budulec.Tekst(ZdaniaKontPracowniczych.KontoPracownikaFirmy(_nazwaFirmy),
            "Pridefen.Styl.TekstTrzeci");
        firma.Margin = new Thickness(0, 0, 18, 4);
        cecha.Children.Add(firma);
        cecha.Children.Add(
            Budulec.Tekst("Widzi tylko programy z listy poniżej, bez klucza licencji",
                "Pridefen.Styl.TekstTrzeci"));
        lewa.Children.Add(cecha);

        var wiersz = new Grid();
        wiersz.ColumnDefinitions.Add(new ColumnDefinition());
        wiersz.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        wiersz.Children.Add(lewa);

        Button? zaproszenie = null;

        // When both flags are true, resending the invitation wins and no restore button is placed
        // on the card. The account panel can still offer restore, because `Konto` checks
        // `MoznaPrzywrocic` on its own.
        if (pracownik.MoznaPonowicZaproszenie)
        {
            zaproszenie = Budulec.Przycisk("Wyślij zaproszenie ponownie", "Pridefen.Styl.PrzyciskGlowny",
                () => Nawigator.BezPrzewracaniaHosta(() => _operacje.PonowAsync(pracownik)));
        }
        else if (pracownik.MoznaPrzywrocic)
        {
            zaproszenie = Budulec.Przycisk("Przywróć dostęp", "Pridefen.Styl.PrzyciskGlowny",
                () => Nawigator.BezPrzewracaniaHosta(() => _operacje.PrzywrocAsync(pracownik)));
        }

        // When neither flag holds, the grid's second column stays empty and takes no width.
        if (zaproszenie is not null)
        {
            Grid.SetColumn(zaproszenie, 1);
            wiersz.Children.Add(zaproszenie);
        }

        return Budulec.Karta(wiersz, new Thickness(20, 18, 20, 18));
    }

    /// <summary>
    /// Lists one row per access entry, then two fixed explanatory paragraphs, then a panel with the
    /// "Dodaj program" button.
    /// </summary>
    private UIElement Programy(WierszPracownika pracownik)
    {
        var wiersze = new StackPanel();

        foreach (var dostep in pracownik.Dostepy)
        {
            // A separator goes before every row except the first. For example, three accesses give
            // row, line, row, line, row.
            if (wiersze.Children.Count > 0)
            {
                wiersze.Children.Add(Budulec.Kreska(new Thickness(0, 12, 0, 12)));
            }

            wiersze.Children.Add(WierszProgramu(pracownik, dostep));
        }

        // The placeholder sentence appears only when there are no accesses. The explanatory
        // paragraphs below are shown in every case.
        if (pracownik.Dostepy.Count == 0)
        {
            wiersze.Children.Add(Budulec.Tekst(
                "Pracownik nie ma jeszcze dostępu do żadnego programu. Dodaj program, żeby mógł aktywować stanowisko.",
                "Pridefen.Styl.TekstTrzeci"));
        }

        wiersze.Children.Add(Budulec.Tekst(
            "Dostęp nadajesz osobno do każdej licencji: jeden program, kilka albo wszystkie. " +
            "Odpięcie programu odcina pracownika od razu, a stanowisko pracownika w tym programie zwalnia Pridefen po akceptacji prośby. " +
            "Na jednej licencji pracownik ma najwyżej jedno stanowisko, a stanowisko zajmuje miejsce z limitu licencji, także na serwerze terminali.",
            "Pridefen.Styl.TekstTrzeci",
            margines: new Thickness(0, 14, 0, 0)));

        wiersze.Children.Add(Budulec.Tekst(
            "Gdy licencja wygaśnie, dostęp i stanowiska zostają. Po przedłużeniu ci sami pracownicy pracują dalej, bez ponownej aktywacji.",
            "Pridefen.Styl.TekstTrzeci",
            margines: new Thickness(0, 8, 0, 0)));

        var bezDostepu = Stan.LicencjeBezDostepu(pracownik.Id);

        // The last argument is true only when `LicencjeBezDostepu` returns at least one license
        // for this employee.
        var dodaj = Budulec.Przycisk("Dodaj program", "Pridefen.Styl.PrzyciskMaly",
            () => Nawigator.BezPrzewracaniaHosta(() => _operacje.DodajProgramAsync(pracownik)),
            null,
            bezDostepu.Count > 0);

        return Budulec.Panel("Dostęp do programów", wiersze, null, dodaj);
    }

    /// <summary>
    /// The row's text comes from `ZdaniaKontPracowniczych` based on the seat, which may be null.
    /// The buttons are right-aligned in an auto column.
    /// </summary>
    private UIElement WierszProgramu(WierszPracownika pracownik, DostepDoProgramu dostep)
    {
        var stanowisko = dostep.Stanowisko;
        var (styl, etykieta) = ZdaniaKontPracowniczych.PastylkaProgramu(stanowisko);

        var nazwa = new WrapPanel();
        var nazwaProgramu = Budulec.Tekst(dostep.Program, "Pridefen.Styl.Tekst");
        nazwaProgramu.FontWeight = FontWeights.SemiBold;
        nazwaProgramu.Margin = new Thickness(0, 0, 8, 0);
        nazwaProgramu.VerticalAlignment = VerticalAlignment.Center;
        nazwa.Children.Add(nazwaProgramu);
        nazwa.Children.Add(Budulec.Pastylka(styl, etykieta));

        var kolumna = new StackPanel { Margin = new Thickness(0, 0, 16, 0) };
        kolumna.Children.Add(nazwa);
        // The second argument is the negation of `Konto.Czynne`, so the description also reflects
        // an inactive account.
        kolumna.Children.Add(Budulec.Tekst(
            ZdaniaKontPracowniczych.OpisProgramu(stanowisko, !pracownik.Konto.Czynne),
            "Pridefen.Styl.TekstTrzeci",
            margines: new Thickness(0, 4, 0, 0)));

        var akcje = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

        // The release button appears only for a seat on this computer that is not waiting on
        // Pridefen, and only when the state allows releasing.
        if (stanowisko is { TenKomputer: true, CzekaNaPridefen: false } && Stan.MoznaZwalniac)
        {
            // If the license id no longer resolves in `Stan`, the release button is left out
            // quietly and only "Odepnij program" remains.
            var licencja = Stan.Licencja(dostep.IdLicencji);
            if (licencja is not null)
            {
                var zwolnij = Budulec.Przycisk("Zwolnij stanowisko", "Pridefen.Styl.PrzyciskMaly",
                    () => Nawigator.BezPrzewracaniaHosta(() => _operacje.ZwolnijAsync(licencja, pracownik.Id, null)));
                zwolnij.Margin = new Thickness(8, 0, 0, 0);
                akcje.Children.Add(zwolnij);
            }
        }

        // The unpin button is added for every access, whatever the seat state.
        var odepnij = Budulec.Przycisk("Odepnij program", "Pridefen.Styl.PrzyciskMaly",
            () => Nawigator.BezPrzewracaniaHosta(() => _operacje.OdepnijAsync(pracownik, dostep.IdLicencji)));
        odepnij.Margin = new Thickness(8, 0, 0, 0);
        akcje.Children.Add(odepnij);

        var wiersz = new Grid();
        wiersz.ColumnDefinitions.Add(new ColumnDefinition());
        wiersz.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        wiersz.Children.Add(kolumna);
        Grid.SetColumn(akcje, 1);
        wiersz.Children.Add(akcje);

        return wiersz;
    }

    /// <summary>
    /// The top block offers either restore or suspend, depending on `MoznaPrzywrocic`. The bottom
    /// block always offers deletion.
    /// </summary>
    private UIElement Konto(WierszPracownika pracownik)
    {
        var stanowisko = new StackPanel();

        var gora = new StackPanel();
        if (pracownik.MoznaPrzywrocic)
        {
            gora.Children.Add(Budulec.Rzad(Budulec.Przycisk("Przywróć dostęp", "Pridefen.Styl.PrzyciskGlowny",
                () => Nawigator.BezPrzewracaniaHosta(() => _operacje.PrzywrocAsync(pracownik)))));
            gora.Children.Add(Budulec.Tekst(ZdaniaKontPracowniczych.OpisPrzywrocenia(pracownik),
                "Pridefen.Styl.TekstTrzeci",
                margines: new Thickness(0, 6, 0, 0)));
        }
        else
        {
            gora.Children.Add(Budulec.Rzad(Budulec.Przycisk("Wstrzymaj dostęp", "Pridefen.Styl.Przycisk",
                () => Nawigator.BezPrzewracaniaHosta(() => _operacje.WstrzymajAsync(pracownik)))));
            gora.Children.Add(Budulec.Tekst(
                "Na urlop albo do wyjaśnienia. Konto, programy i stanowiska zostają, przywrócisz je jednym kliknięciem.",
                "Pridefen.Styl.TekstTrzeci",
                margines: new Thickness(0, 6, 0, 0)));
        }

        var dol = new StackPanel();
        dol.Children.Add(Budulec.Rzad(Budulec.Przycisk("Usuń konto", "Pridefen.Styl.PrzyciskNiszczacy",
            () => Nawigator.BezPrzewracaniaHosta(() => _operacje.UsunAsync(pracownik)))));
        dol.Children.Add(Budulec.Tekst(
            "Odcina pracownika od razu. Stanowiska zwalnia Pridefen po akceptacji prośby. Adres e-mail będzie można zaprosić ponownie.",
            "Pridefen.Styl.TekstTrzeci",
            margines: new Thickness(0, 6, 0, 0)));

        // Both blocks are stacked with 14 spacing, in the same way the main content uses it.
        Budulec.Dodaj(stanowisko, 14, gora, dol);

        return Budulec.Panel("Konto pracownika", stanowisko);
    }
}
