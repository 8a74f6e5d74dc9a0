using System.Windows;

namespace Priretia.MigrationAssistant.App.Uslugi
{
    /// <summary>
    /// Dołączona właściwość ze stanem walidacyjnym kontrolki parametru.
    /// </summary>
    public static class Walidacja
    {
        /// <summary>Stan walidacyjny kontrolki/parametru (<see cref="StanWalidacji"/>); domyślny: Nieznany.</summary>
        public static readonly DependencyProperty StanProperty =
            DependencyProperty.RegisterAttached(
                "Stan",
                typeof(StanWalidacji),
                typeof(Walidacja),
                new FrameworkPropertyMetadata(StanWalidacji.Nieznany));

        /// <summary>Ustawia stan walidacyjny kontrolki.</summary>
        public static void SetStan(DependencyObject element, StanWalidacji stan)
        {
            // A null element is ignored instead of throwing, so callers without a control need no
            // check of their own.
            if (element == null)
            {
                return;
            }
            element.SetValue(StanProperty, stan);
        }

        /// <summary>Pobiera stan walidacyjny kontrolki. Domyślny: Nieznany.</summary>
        public static StanWalidacji GetStan(DependencyObject element)
        {
            if (element == null)
            {
                // Null gets the same value as the registered default, so callers cannot tell a
                // missing element from an unset state.
                return StanWalidacji.Nieznany;
            }
            // An element where the state was never set returns Nieznany from the property
            // metadata.
            return (StanWalidacji)element.GetValue(StanProperty);
        }
    }
}
