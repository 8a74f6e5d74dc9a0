using System.Collections.Generic;

using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Wyłapuje moment, w którym licencja właśnie powstała lub ruszyła — bo wtedy okno
/// licencyjne może zaproponować zamknięcie i przejście do programu.
///
/// <para>Liczy się przejście ze stanu "nieczynna" do "czynna", a nie samo trwanie
/// licencji. Pierwszy pomiar, zanim cokolwiek wiadomo o poprzednim stanie, nie
/// wywołuje pytania.</para>
/// </summary>
public sealed class CzuwanieNadLicencjaProgramu
{
    public const string Tytul = "Licencja aktywna";
    public const string Tresc = "Licencja jest aktywna. Czy zamknąć okno licencji i przejść do programu?";
    public const string NapisPrzejdz = "Przejdź do programu";
    public const string NapisZostan = "Zostań w oknie licencji";

    /// <summary>Co mówił poprzedni pomiar. <c>null</c> = jeszcze nie mierzyliśmy.</summary>
    private bool? _poprzednio;

    public bool ZnaStan => _poprzednio.HasValue;

    /// <summary>True — wolno pokazać pytanie: licencja jest czynna, a <b>poprzednio</b>
    /// nie była. Pierwszy pomiar bez wiedzy daje fałsz.</summary>
    public bool Obserwuj(bool czynna)
    {
        // Read the previous value before overwriting it, so the check compares against the last
        // measurement and not the current one.
        bool? poprzednio = _poprzednio;
        _poprzednio = czynna;
        // Comparing with false rather than negating keeps null (no earlier measurement) from
        // counting as a transition: null→true gives false, false→true gives true, true→true gives
        // false.
        return czynna && poprzednio == false;
    }

    /// <summary>
    /// Jest jakikolwiek wiersz spoza listy konta z licencją, która nie jest zakończona
    /// ani zablokowana przez zmianę czasu, w stanie aktywnym, z niezgodnym NIP-em
    /// albo demo.
    /// </summary>
    public static bool CzyCzynna(IEnumerable<PozycjaLicencji>? pozycje)
    {
        // No rows at all means nothing is running.
        if (pozycje is null)
        {
            return false;
        }

        foreach (PozycjaLicencji pozycja in pozycje)
        {
            // Account-list rows, rows without a license, finished ones and ones blocked by a clock
            // change never count, whatever their state.
            if (pozycja is null || pozycja.ZListyKonta || !pozycja.MaLicencje || pozycja.Zakonczona || pozycja.ZablokowanaZmianaCzasu)
            {
                continue;
            }

            if (pozycja.Stan is StanPanelu.Active or StanPanelu.NipMismatch or StanPanelu.Demo)
            {
                return true;
            }
        }

        return false;
    }
}
