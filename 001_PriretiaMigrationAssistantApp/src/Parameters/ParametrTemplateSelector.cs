using Priretia.MigrationAssistant.App.ViewModels;
using Priretia.MigrationAssistant.Core.Parameters;
using System.Windows;
using System.Windows.Controls;

namespace Priretia.MigrationAssistant.App.Parameters
{
    /// <summary>
    /// Dobiera edytor parametru wg rodzaju (<see cref="ParamKind"/>) z <see cref="ParametrViewModel"/>;
    /// gdy brak szablonu danego rodzaju — szablon zastępczy, w ostateczności zwykły tekst
    /// (także dla wszystkiego, co nie jest parametrem).
    /// </summary>
    public sealed class ParametrTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Liczba
        {
            get;
            set;
        }

        public DataTemplate Kwota
        {
            get;
            set;
        }

        public DataTemplate Data
        {
            get;
            set;
        }

        public DataTemplate Przelacznik
        {
            get;
            set;
        }

        public DataTemplate Wybor
        {
            get;
            set;
        }

        public DataTemplate Slownik
        {
            get;
            set;
        }

        public DataTemplate SlownikWielokrotny
        {
            get;
            set;
        }

        public DataTemplate Tekst
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Anything that is not a ParametrViewModel gets Tekst; if Tekst is also unset, null is
            // returned and WPF uses its default presentation.
            var parametr = item as ParametrViewModel;
            if (parametr == null)
            {
                return Tekst;
            }
            switch (parametr.Rodzaj)
            {
                case ParamKind.Liczba:
                    return Liczba ?? Tekst;
                case ParamKind.Kwota:
                    // Each kind falls back to the nearest related template. Example: for a Kwota
                    // with only Liczba set, the integer editor is used.
                    return Kwota ?? Liczba ?? Tekst;
                case ParamKind.Data:
                    return Data ?? Tekst;
                case ParamKind.Przelacznik:
                    return Przelacznik ?? Tekst;
                case ParamKind.Wybor:
                    // Wybor and Slownik fall back to each other, so setting either template alone
                    // is enough for both kinds.
                    return Wybor ?? Slownik ?? Tekst;
                case ParamKind.Slownik:
                    return Slownik ?? Wybor ?? Tekst;
                case ParamKind.SlownikWielokrotny:
                    // A multi-select list falls back to the single-select dictionary editor before
                    // plain text.
                    return SlownikWielokrotny ?? Slownik ?? Tekst;
                default:
                    return Tekst;
            }
        }
    }
}
