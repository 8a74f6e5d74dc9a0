using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Priretia.MigrationAssistant.Core.Parameters
{
    /// <summary>Parametry zadania — klasa z polami <see cref="ParamAttribute"/>, sprawdzająca się sama.</summary>
    public interface ITaskParameters
    {
        ValidationResult Waliduj();
    }

    /// <summary>Rodzaj edytora pola parametru — rozpoznawany z typu właściwości i atrybutu.</summary>
    public enum ParamKind { Tekst, Liczba, Kwota, Data, Przelacznik, Wybor, Slownik, SlownikWielokrotny }

    /// <summary>Źródło pozycji słowników rozwijanych (<see cref="Slowniki"/>).</summary>
    public interface ISlownikSource
    {
        Task<IReadOnlyList<SlownikPozycja>> PobierzAsync(string nazwaSlownika, CancellationToken ct = default);
    }
}
