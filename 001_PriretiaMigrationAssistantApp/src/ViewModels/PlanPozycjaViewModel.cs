/*
 * Shows one PlanItem as a numbered plan row. All text and state are read from the model on each
 * access, and the class keeps no copies. Nothing here observes the model, so the owner must call
 * Odswiez after the item's state or summary changes.
 */
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>Wiersz planu wykonania: numer kolejności, nazwa zadania i bieżący stan.</summary>
    public sealed class PlanPozycjaViewModel : ObservableObject
    {
        public PlanPozycjaViewModel(int numer, PlanItem model)
        {
            Numer = numer;
            Model = model ?? throw new System.ArgumentNullException(nameof(model));
        }

        public int Numer { get; }
        public PlanItem Model { get; }

        public string Nazwa => Model.Deskryptor.Nazwa;
        public string Stan => Model.StanTekst;
        public PlanItemState StanModelu => Model.Stan;
        public bool Wykonane => Model.Stan == PlanItemState.Gotowe;

        /// <summary>Podsumowanie pozycji, a gdy go brak — opis parametrów.</summary>
        public string Podtytul => string.IsNullOrWhiteSpace(Model.Podsumowanie)
            ? "parametry: " + Model.OpisParametrow
            : Model.Podsumowanie;

        /// <summary>
        /// Nazwa and Numer are not re-notified, so they are treated as fixed for the row.
        /// </summary>
        public void Odswiez()
        {
            Powiadom(nameof(Stan));
            Powiadom(nameof(StanModelu));
            Powiadom(nameof(Wykonane));
            Powiadom(nameof(Podtytul));
        }
    }
}
