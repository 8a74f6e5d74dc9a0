using System.Collections.Generic;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Pilnuje, kiedy licencja w panelu licencji staje się czynna, żeby host
    /// mógł zaproponować zamknięcie okna licencji i przejście do programu.
    ///
    /// Pytanie pada tylko przy <b>przejściu</b> z nie-czynnej na czynną, a nie
    /// przy samym stanie czynnym. Pierwszy odczyt tylko zapamiętuje stan
    /// (<see cref="ZnaStan"/> pozostaje <c>false</c> do pierwszego odczytu).
    /// </summary>
    public sealed class CzuwanieNadLicencjaProgramu
    {
        /// <summary>Pytanie pokazywane przez host, gdy licencja staje się czynna.</summary>
        public const string Tytul = "Licencja aktywna";
        public const string Tresc = "Licencja jest aktywna. Czy zamknąć okno licencji i przejść do programu?";
        public const string NapisPrzejdz = "Przejdź do programu";
        public const string NapisZostan = "Zostań w oknie licencji";

        private bool? _poprzednio;

        /// <summary>Czy miernik widział już stan panelu</summary>
        public bool ZnaStan { get { return _poprzednio.HasValue; } }

        /// <summary>
        /// Zapamiętuje stan panelu i zwraca <c>true</c> tylko wtedy, gdy
        /// poprzedni znany stan był nie-czynny, a obecny jest czynny.
        /// </summary>
        public bool Obserwuj(bool czynna)
        {
            // The previous state is read before it is overwritten. On the first call it is null,
            // and null == false is false, so the first observation never reports a transition,
            // even when the license is already active.
            var poprzednio = _poprzednio;
            _poprzednio = czynna;
            return czynna && poprzednio == false;
        }

        /// <summary>
        /// Czy panel licencji ma licencję czynną na tym komputerze.
        ///
        /// Pozycje z listy konta, licencje zakończone i zablokowane po zmianie
        /// czasu nie są brane pod uwagę.
        /// </summary>
        public static bool CzyCzynna(IEnumerable<PozycjaLicencji>? pozycje)
        {
            // A missing list counts as not active, the same as a list with no qualifying entry.
            if (pozycje is null) return false;
            foreach (var p in pozycje)
            {
                if (p is null || p.ZListyKonta) continue;
                // Only the Aktywna, Ostrzezenie and Demo panel states count. Any other state is
                // treated as not active, even when a license is present and not ended.
                if (p.MaLicencje && !p.Zakonczona && !p.ZablokowanaZmianaCzasu
                    && (p.Stan == StanPanelu.Aktywna || p.Stan == StanPanelu.Ostrzezenie
                        || p.Stan == StanPanelu.Demo)) return true;
            }
            return false;
        }
    }
}
