/*
 * Shows a borderless, topmost busy window on its own STA thread with its own dispatcher. Pokaz
 * measures the owner on the calling thread, starts the window thread and waits up to two seconds
 * for the window to appear. Aktualizuj queues progress text onto the window's dispatcher. Dispose
 * closes the window, shuts the dispatcher down and joins the thread. _dispatcher is assigned on
 * the window thread, and Dispose clears it, so calls made before it is set or after disposal
 * return without effect. The expected sequence is Pokaz, any number of Aktualizuj calls, then
 * Dispose.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Priretia.MigrationAssistant.App.Uslugi
{
    /// <summary>
    /// Modalny „ekran zajętości” — pokazywany na czas zapisu w bazie.
    /// Okno bez ramki i paska tytułowego: biała ramka z tytułem, opisem, paskiem postępu i polem postępu.
    /// Działa we własnym wątku z własnym dyspatcherem — nie blokuje analizy w wątku tła modelu,
    /// a model może za jego pomocą zaktualizować postęp (np. „25 / 412 zapisów”).
    /// </summary>
    internal sealed class OknoZajetosci : IDisposable
    {
        private readonly string _tytul;
        private readonly string _tresc;
        private readonly Rect _obszarWlasciciela;
        private Thread _watek;
        private Dispatcher _dispatcher;
        private Window _okno;
        private TextBlock _polePostepu;
        /// <summary>
        /// This event is signalled once the window is shown, which lets Uruchom block until the
        /// window exists.
        /// </summary>
        private readonly ManualResetEventSlim _pokazane = new ManualResetEventSlim(false);

        private OknoZajetosci(string tytul, string tresc, Rect obszarWlasciciela)
        {
            _tytul = tytul;
            _tresc = tresc;
            _obszarWlasciciela = obszarWlasciciela;
        }

        /// <summary>
        /// Pokazuje okno zajętości i zwraca uchwyt do aktualizacji postępu i zamknięcia
        /// (przez <see cref="IDisposable.Dispose"/>).
        /// <paramref name="wlasciciel"/> wyznacza obszar okna nadrzędnego, do którego środkowane
        /// jest okno zajętości. Bez właściciela — środek ekranu.
        /// </summary>
        public static OknoZajetosci Pokaz(string tytul, string tresc, Window wlasciciel)
        {
            // The owner's bounds are read here because a WPF Window may only be touched from the
            // thread that created it.
            Rect obszar = ObszarOkna(wlasciciel);
            var okno = new OknoZajetosci(tytul, tresc, obszar);
            okno.Uruchom();
            return okno;
        }

        private static Rect ObszarOkna(Window okno)
        {
            // Rect.Empty means "centre on screen". Left and Top are NaN before the owner has a
            // position, and the actual size is 0 before layout.
            if (okno == null || double.IsNaN(okno.Left) || double.IsNaN(okno.Top) || okno.ActualWidth <= 0 || okno.ActualHeight <= 0)
            {
                return Rect.Empty;
            }
            return new Rect(okno.Left, okno.Top, okno.ActualWidth, okno.ActualHeight);
        }

        private void Uruchom()
        {
            _watek = new Thread(Petla)
            {
                IsBackground = true,
                Name = "OknoZajetosci"
            };
            // WPF windows require an STA thread. Because the thread is a background thread, it
            // does not keep the process alive.
            _watek.SetApartmentState(ApartmentState.STA);
            _watek.Start();
            // The wait lasts at most two seconds. If the window is slower, Pokaz returns anyway.
            // _dispatcher is set before the event is signalled, so once the wait succeeds,
            // Aktualizuj reaches the window.
            _pokazane.Wait(TimeSpan.FromSeconds(2));
        }

        private void Petla()
        {
            // This must be captured before the event is signalled so that callers find the
            // dispatcher.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _okno = Zbuduj();
            _okno.ContentRendered += (s, e) =>
            {
                _pokazane.Set();
            };
            _okno.Show();
            // Setting the event a second time is harmless, because ManualResetEventSlim stays set.
            _pokazane.Set(); // gdyby ContentRendered nie wystrzelił (awaria grafiki i.t.p.)
            // This runs the message loop until Dispose calls InvokeShutdown.
            Dispatcher.Run();
        }

        private Window Zbuduj()
        {
            var naglowek = new TextBlock
            {
                Text = _tytul,
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0x1D, 0x1C, 0x1B))
            };
            var opis = new TextBlock
            {
                Text = _tresc,
                Margin = new Thickness(0, 8, 0, 0),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.FromRgb(0x6E, 0x6C, 0x68))
            };
            var postep = new ProgressBar
            {
                IsIndeterminate = true,
                Height = 4,
                Margin = new Thickness(0, 16, 0, 0),
                BorderThickness = new Thickness(0),
                Background = new SolidColorBrush(Color.FromRgb(0xDE, 0xDC, 0xD7)),
                Foreground = new SolidColorBrush(Color.FromRgb(0x1D, 0x1C, 0x1B))
            };
            // The text block is kept in a field so that Aktualizuj can change its text later.
            _polePostepu = new TextBlock
            {
                Margin = new Thickness(0, 10, 0, 0),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0x1D, 0x1C, 0x1B))
            };
            var panel = new StackPanel();
            panel.Children.Add(naglowek);
            panel.Children.Add(opis);
            panel.Children.Add(postep);
            panel.Children.Add(_polePostepu);
            var ramka = new Border
            {
                Background = new SolidColorBrush(Colors.White),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0xDE, 0xDC, 0xD7)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(22, 20, 22, 22),
                Child = panel
            };
            var okno = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                SizeToContent = SizeToContent.Height,
                Width = 380,
                Background = new SolidColorBrush(Colors.White),
                Content = ramka
            };
            // The position must be set before Show, because UstawPolozenie sets
            // WindowStartupLocation.
            UstawPolozenie(okno);
            return okno;
        }

        private void UstawPolozenie(Window okno)
        {
            if (_obszarWlasciciela.IsEmpty)
            {
                okno.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }
            okno.WindowStartupLocation = WindowStartupLocation.Manual;
            // This centres the window horizontally on the owner. For an owner with Left 100 and
            // Width 1000, the result is 100 + (1000 − 380) / 2 = 410.
            okno.Left = _obszarWlasciciela.Left + (_obszarWlasciciela.Width - okno.Width) / 2;
            // The height is not known before layout because of SizeToContent, so 130 stands in for
            // it. For an owner with Top 50 and Height 800, the result is 50 + (800 − 130) / 2 =
            // 385.
            okno.Top = _obszarWlasciciela.Top + (_obszarWlasciciela.Height - 130) / 2; // 130 ≈ wysokość treści
        }

        /// <summary>Aktualizuje tekst postępu (bezpieczne z dowolnego wątku, kolejka asynchroniczna).</summary>
        public void Aktualizuj(string postep)
        {
            // A local copy keeps a concurrent Dispose, which nulls the field, from invalidating
            // the check.
            Dispatcher d = _dispatcher;
            if (d == null)
            {
                return;
            }
            try
            {
                // BeginInvoke does not wait, and updates are applied in order on the window
                // thread. A null text is shown as empty.
                d.BeginInvoke(new Action(() =>
                {
                    if (_polePostepu != null)
                    {
                        _polePostepu.Text = postep ?? string.Empty;
                    }
                }), Array.Empty<object>());
            }
            catch (Exception)
            {
                // dyspatcher zamknięty — pomijamy, to tylko postęp ekranu
            }
        }

        public void Dispose()
        {
            Dispatcher d = _dispatcher;
            if (d == null)
            {
                return;
            }
            try
            {
                // Invoke is synchronous, so the window is closed before the dispatcher is shut
                // down.
                d.Invoke(new Action(() =>
                {
                    if (_okno != null)
                    {
                        _okno.Close();
                        _okno = null;
                    }
                }));
                // The shutdown ends Dispatcher.Run in Petla, which lets the thread exit. Join then
                // waits for it for at most two seconds.
                d.InvokeShutdown();
                if (_watek != null)
                {
                    _watek.Join(TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception)
            {
                // wątek i tak za chwilę sam padnie (background + Dispatcher.Run wyjdzie)
            }
            finally
            {
                _dispatcher = null;
                _watek = null;
                _polePostepu = null;
                // Because _dispatcher is now null, a second Dispose returns early and does not
                // dispose the event again.
                _pokazane.Dispose();
            }
        }
    }
}
