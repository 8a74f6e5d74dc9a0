/*
 * Main window code-behind: it hands the view model delegates for dialogs, messages, the clipboard,
 * the profile picker and the mode prompt, so the model reaches the user only through them. When
 * the model reports changed result columns, the grid is rebuilt: the fixed columns stay and every
 * other column is dropped. Then one read-only column is added per result field, followed by Akcja
 * and, if enabled, Ocena, and then headers, widths and grouping are set. Events from other threads
 * reach controls through NaWatkuUi. The chosen work mode and the plan panel state are saved in
 * TrybStore.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Priretia.MigrationAssistant.App.Bootstrap;
using Priretia.MigrationAssistant.App.ViewModels;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Tasks;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;

namespace Priretia.MigrationAssistant.App.Views;

/// <summary>
/// Okno główne: katalog zadań, siatka wyników z kolumnami z przebiegu i dziennik.
/// Zmiany zgłaszane z innych wątków trafiają na wątek interfejsu.
/// </summary>
public partial class MainWindow : ThemedWindow
{
    /// <summary>Kolumny, które siedzą w siatce zawsze (reszta przychodzi z przebiegu).</summary>
    private static readonly string[] KolumnyStale =
        { nameof(FindingViewModel.Zaznaczenie), nameof(FindingViewModel.Klucz), nameof(FindingViewModel.Etykieta) };

    private readonly MainViewModel _model;
    private readonly TrybStore _tryby;

    public MainWindow(MainViewModel model, TrybStore tryby)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _tryby = tryby ?? throw new ArgumentNullException(nameof(tryby));

        InitializeComponent();
        // DataContext is set after InitializeComponent so the XAML bindings resolve against the
        // model.
        DataContext = _model;

        // The delegates are assigned in the constructor, before the model can ask anything through
        // them.
        _model.PytanieOKopie = PytajOKopie;
        _model.PokazKomunikat = komunikat => DXMessageBox.Show(komunikat, "Asystent Migracji GT→nexo",
            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        _model.WybierzPlikProfilu = WybierzProfil;
        _model.PytanieOTryb = ZapytajOTryb;
        // The irreversible-task prompt passes the task descriptor and record count straight to the
        // modal window and returns its answer.
        _model.PytanieONieodwracalnym = (deskryptor, rekordow) =>
            PotwierdzenieNieodwracalnegoWindow.Pokaz(this, deskryptor, rekordow);
        _model.SkopiujDoSchowka = tekst => System.Windows.Clipboard.SetText(tekst);
        // Each change of the model's panel flag is written to the store by ZapamietajStanPanelu.
        _model.PropertyChanged += ZapamietajStanPanelu;
        // The event may come from a worker thread, and grid columns must be touched on the
        // window's dispatcher thread.
        _model.KolumnyZmienione += (_, _) => NaWatkuUi(() => PrzebudujKolumny());

        // Dziennik przewija się do ostatniego wpisu, gdy w nim przybywa.
        _model.Log.Dopisano += (_, _) => NaWatkuUi(PrzewinDziennik);
    }

    private void ZamknijZZaslony(object sender, System.Windows.RoutedEventArgs e)
    {
        Close();
    }

    // --- siatka: statyczne kolumny + po jednej na pole z przebiegu ------------------------
    // Kolumny z przebiegu są wiązane po nazwie przez indeks Kolumny[...].
    private void PrzebudujKolumny()
    {
        // Removal runs from the end so RemoveAt does not shift indexes still to be visited. Akcja
        // and Ocena are not fixed, so they are removed here and added again after the result
        // columns.
        for (var i = GridWyniku.Columns.Count - 1; i >= 0; i--)
        {
            if (!KolumnyStale.Contains(GridWyniku.Columns[i].FieldName))
            {
                GridWyniku.Columns.RemoveAt(i);
            }
        }

        foreach (var kolumna in _model.KolumnyWyniku)
        {
            // FieldName and header are the field name. The binding path "Kolumny[name]" reads that
            // key through the row's indexer over its column dictionary.
            var dodawana = new GridColumn
            {
                FieldName = kolumna,
                Header = kolumna,
                Binding = new System.Windows.Data.Binding($"Kolumny[{kolumna}]"),
                ReadOnly = true,
                Width = new GridColumnWidth(SzerokoscKolumny(kolumna))
            };

            // The display format is chosen from the first non-empty value of the column in the
            // current rows. With no rows, null is passed, and a null pattern leaves the column's
            // default display.
            var wzorzec = Priretia.MigrationAssistant.Core.Findings.FormatWartosci.WzorzecDla(PierwszaWartosc(kolumna), kolumna);
            if (wzorzec != null)
            {
                dodawana.EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings { DisplayFormat = wzorzec };
            }

            GridWyniku.Columns.Add(dodawana);
        }

        GridWyniku.Columns.Add(new GridColumn
        {
            FieldName = nameof(FindingViewModel.Akcja),
            Header = "Akcja",
            ReadOnly = true,
            Width = new GridColumnWidth(160)
        });

        // Ocena is added only when the model asks for it, so a rebuild with PokazOcene false drops
        // the column.
        if (_model.PokazOcene)
        {
            GridWyniku.Columns.Add(new GridColumn
            {
                FieldName = nameof(FindingViewModel.Ocena),
                Header = "Ocena",
                ReadOnly = true,
                Width = new GridColumnWidth(120)
            });
        }

        // The fixed columns are not recreated, only updated: key visibility, the record header
        // from the model, then the selection header and width.
        KolumnaKlucza.Visible = _model.Ui.PokazIdentyfikatory;
        KolumnaEtykiety.Header = _model.NaglowekRekordu;
        OpiszKratke();
        // Grouping runs last because it loops over the full column set just built.
        UstawGrupowanie();
    }

    /// <summary>
    /// Pierwsza niepusta wartość kolumny — po niej dobierany jest format wyświetlania.
    /// </summary>
    private object? PierwszaWartosc(string kolumna)
    {
        // Rows are scanned in order. Null and DBNull are skipped, and null is returned when no row
        // holds a value for the key.
        foreach (var wiersz in _model.Wyniki)
        {
            if (wiersz.Kolumny.TryGetValue(kolumna, out var wartosc) && wartosc is not null and not DBNull)
            {
                return wartosc;
            }
        }
        return null;
    }

    /// <summary>
    /// Kolumna zaznaczenia: przy wyborze jednego w grupie to „Zostaje", poza nim zwykły hak.
    /// </summary>
    private void OpiszKratke()
    {
        // In pick-one-per-group mode the selection column becomes "Zostaje" at width 78; otherwise
        // it is a 42-wide tick column.
        var jeden = _model.WyborJednegoWGrupie;
        KolumnaZaznaczenia.Header = jeden ? "Zostaje" : "✓";
        KolumnaZaznaczenia.Width = new GridColumnWidth(jeden ? 78 : 42);
    }

    /// <summary>Grupuje siatkę po kolumnie wskazanej przez model i rozwija grupy.</summary>
    private void UstawGrupowanie()
    {
        var grupujaca = _model.KolumnaGrupujaca;
        foreach (var kolumna in GridWyniku.Columns)
        {
            // Exactly the columns whose FieldName matches the model's name, case-insensitively,
            // get GroupIndex 0. All others get -1, which clears earlier grouping. An empty name
            // ungroups everything.
            kolumna.GroupIndex = !string.IsNullOrEmpty(grupujaca)
                && string.Equals(kolumna.FieldName, grupujaca, StringComparison.OrdinalIgnoreCase) ? 0 : -1;
        }
        if (!string.IsNullOrEmpty(grupujaca))
        {
            GridWyniku.ExpandAllGroups();
        }
    }

    /// <summary>Szerokość kolumny wyniku po fragmencie jej nazwy.</summary>
    private static double SzerokoscKolumny(string kolumna)
    {
        // The first matching fragment wins. For example, "Nazwa dokumentu" contains "Nazwa" and
        // gets 320, not 150. A name matching nothing gets 100.
        if (kolumna.IndexOf("Nazwa", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return 320;
        }
        if (kolumna.IndexOf("NIP", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return 120;
        }
        if (kolumna.IndexOf("Saldo", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return 120;
        }
        if (kolumna.IndexOf("dokument", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return 150;
        }
        if (kolumna.IndexOf("Symbol", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return 110;
        }
        return 100;
    }

    // --- drzewo katalogu ------------------------------------------------------------------
    private void DrzewoKatalogu_SelectedItemChanged(object sender,
        System.Windows.RoutedPropertyChangedEventArgs<object> e)
    {
        // Only task nodes change the selection; clicking a category node leaves WybraneZadanie as
        // it was.
        if (e.NewValue is ZadanieViewModel zadanie)
        {
            _model.WybraneZadanie = zadanie;
        }
    }

    // --- tryb pracy -------------------------------------------------------------------------
    private TrybPracy ZapytajOTryb(TrybPracy obecny)
    {
        // The stored choice supplies the ask-again flag. The proposed mode and the panel state
        // come from the caller and the model.
        var zapamietany = _tryby.Wczytaj();
        var wynik = WyborTrybuWindow.Pokaz(this, new WyborTrybu(obecny, zapamietany.PytajPonownie, _model.PanelPlanuRozwiniety));
        // The whole answer, including the ask-again flag, is saved before only the mode is
        // returned.
        _tryby.Zapisz(wynik);
        return wynik.Tryb;
    }

    private void ZapamietajStanPanelu(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainViewModel.PanelPlanuRozwiniety))
        {
            return;
        }
        // Read-modify-write: the stored choice is loaded, only its panel flag is replaced, and the
        // result is saved.
        _tryby.Zapisz(_tryby.Wczytaj().ZPanelem(_model.PanelPlanuRozwiniety));
    }

    private bool PytajOKopie(KopiaBazyInfo kopia) =>
        PotwierdzenieKopiiWindow.Pokaz(this, kopia, _model.NazwaBazy, _model.Ui);

    private string? WybierzProfil()
    {
        var okno = new OpenFileDialog
        {
            Title = "Otwórz profil uruchomienia",
            Filter = "Profil uruchomienia (*.json)|*.json|Wszystkie pliki (*.*)|*.*",
            CheckFileExists = true
        };
        // ShowDialog returns bool?; only true yields the file name, while cancel or close yields
        // null.
        return okno.ShowDialog(this) == true ? okno.FileName : null;
    }

    /// <summary>Pokazuje okno wyboru kolumn siatki.</summary>
    private void Kolumny_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        WidokWyniku.ShowColumnChooser();
    }

    /// <summary>Lista wielokrotnego wyboru: zaznacza klucze zapisane w parametrze.</summary>
    private void SlownikWielokrotny_Wczytany(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.ListBox lista || lista.DataContext is not ParametrViewModel parametr)
        {
            return;
        }
        // The selection is cleared first, so only items whose key is in the parameter's set end up
        // selected.
        lista.SelectedItems.Clear();
        foreach (var pozycja in parametr.Pozycje.Where(p => parametr.Zaznaczone.Contains(p.Klucz)))
        {
            lista.SelectedItems.Add(pozycja);
        }
    }

    /// <summary>Lista wielokrotnego wyboru: zaznaczenie trafia do parametru jako zbiór kluczy.</summary>
    private void SlownikWielokrotny_Zmiana(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Changes while the list is not loaded are not written back. Otherwise the full current
        // selection replaces the parameter's keys on each change.
        if (sender is System.Windows.Controls.ListBox { IsLoaded: true } lista && lista.DataContext is ParametrViewModel parametr)
        {
            parametr.ZaznaczoneKlucze = lista.SelectedItems.Cast<object>().ToList();
        }
    }

    /// <summary>Wykonuje akcję na wątku interfejsu — od razu albo przez Dispatcher.</summary>
    private void NaWatkuUi(Action akcja)
    {
        // On the UI thread the action runs at once. Otherwise BeginInvoke queues it, and the
        // caller does not wait.
        if (Dispatcher.CheckAccess())
        {
            akcja();
            return;
        }
        Dispatcher.BeginInvoke(akcja);
    }

    /// <summary>Przewija dziennik do ostatniego wpisu.</summary>
    private void PrzewinDziennik()
    {
        if (ListaDziennika.Items.Count == 0)
        {
            return;
        }
        // Items[^1] is the last entry; the empty check above keeps it from throwing.
        ListaDziennika.ScrollIntoView(ListaDziennika.Items[^1]);
    }
}
