using System;
using System.Collections;
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.App.ViewModels;

/// <summary>
/// Jeden wynik w siatce. Wiersza wykluczonego przez regułę nie da się zaznaczyć
/// (<see cref="MoznaZaznaczyc"/>). Wartości kolumn reguły są pod <see cref="Kolumny"/>;
/// siatka czyta je przez indekser po nazwie.
/// </summary>
public sealed class FindingViewModel : ObservableObject
{
    private readonly System.Action<bool>? _pozmianie;
    private readonly System.Action<FindingViewModel, bool>? _wyborWGrupie;
    private bool _zostaje;

    public FindingViewModel(Finding finding, System.Action<bool>? pozmianie, System.Action<FindingViewModel, bool>? wyborWGrupie = null)
    {
        Model = finding ?? throw new ArgumentNullException(nameof(finding));
        _pozmianie = pozmianie;
        _wyborWGrupie = wyborWGrupie;
    }

    public Finding Model { get; }

    public string Klucz => Model.Klucz;

    public string Etykieta => Model.Etykieta;

    public string Akcja => Model.Akcja;

    public string Ocena => Model.Ocena;

    public Severity Waga => Model.Waga;

    public bool Wykluczony => Model.Wykluczony;

    public bool MoznaZaznaczyc => !Model.Wykluczony;

    public bool Zatwierdzone
    {
        get => Model.Zatwierdzone;
        set
        {
            // No-op on equal value, so no change notifications and the callback fire twice for the
            // same state.
            if (Model.Zatwierdzone == value)
            {
                return;
            }
            Model.Zatwierdzone = value;
            Powiadom(nameof(Zatwierdzone));
            // Zaznaczenie is also notified because in normal mode it mirrors Zatwierdzone.
            Powiadom(nameof(Zaznaczenie));
            // The callback runs after the model is updated and notifications sent, with the new
            // value.
            _pozmianie?.Invoke(value);
        }
    }

    /// <summary>
    /// Grupa wiersza; pusty tekst, gdy jej brak.
    /// </summary>
    public string Grupa => Model.Grupa ?? string.Empty;

    /// <summary>
    /// True, gdy wiersz należy do wyboru jednego w grupie.
    /// </summary>
    public bool TrybWyboruWGrupie => _wyborWGrupie is not null;

    /// <summary>
    /// W zwykłym wierszu hak to zatwierdzenie; przy wyborze w grupie hak
    /// to „zostaje", a zmianę przekazuje się do obsługi grupy.
    /// </summary>
    public bool Zaznaczenie
    {
        // With group choice the tick shows the local "stays" flag, not approval, so the two can
        // differ.
        get => _wyborWGrupie is null ? Model.Zatwierdzone : _zostaje;
        set
        {
            if (_wyborWGrupie is null)
            {
                Zatwierdzone = value;
                return;
            }
            if (_zostaje == value)
            {
                return;
            }
            // In group mode the setter does not change _zostaje itself; the group handler must
            // call UstawZostaje, which lets it clear other rows of the group.
            _wyborWGrupie(this, value);
        }
    }

    /// <summary>
    /// Ustawia stan „zostaje" wiersza i powiadamia o zmianie zaznaczenia.
    /// </summary>
    public void UstawZostaje(bool zostaje)
    {
        if (_zostaje == zostaje)
        {
            return;
        }
        _zostaje = zostaje;
        Powiadom(nameof(Zaznaczenie));
    }

    /// <summary>
    /// Wpisuje opis do kolumny „Pozostaje" i odświeża <see cref="Kolumny"/>.
    /// </summary>
    public void UstawZostajeWKolumnie(string opis)
    {
        // Null is stored as an empty string; the key is added when missing.
        Model.Kolumny["Pozostaje"] = opis ?? string.Empty;
        // Notifies Kolumny as a whole because the grid reads it through an index binding.
        Powiadom(nameof(Kolumny));
    }

    public IDictionary<string, object?> Kolumny => Model.Kolumny;

    /// <summary>Wartość kolumny po nazwie; null, gdy jej brak.</summary>
    public object? this[string kolumna] =>
        Model.Kolumny.TryGetValue(kolumna, out var wartosc) ? wartosc : null;
}
