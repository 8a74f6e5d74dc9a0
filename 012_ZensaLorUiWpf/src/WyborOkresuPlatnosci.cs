#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Wpf
{
    /// <summary>Describes the choice between a monthly and a yearly billing period.</summary>
    public sealed class WyborOkresuPlatnosci
    {
        /// <summary>Initializes a new instance of the <see cref="WyborOkresuPlatnosci"/> class.</summary>
        /// <param name="zdanieMiesiac">Text describing the monthly option.</param>
        /// <param name="zdanieRok">Text describing the yearly option.</param>
        /// <param name="rocznyNaStart">true to preselect the yearly option; otherwise, false.</param>
        /// <param name="zalozSesje">Starts a payment session for the chosen period.</param>
        public WyborOkresuPlatnosci(string zdanieMiesiac, string zdanieRok, bool rocznyNaStart, Func<string, CancellationToken, Task<WynikZmianyOkresu>> zalozSesje)
        {
            // Null texts are rejected here, so the dialog never receives a missing label. Empty
            // strings are still accepted.
            ZdanieMiesiac = zdanieMiesiac ?? throw new ArgumentNullException(nameof(zdanieMiesiac));
            ZdanieRok = zdanieRok ?? throw new ArgumentNullException(nameof(zdanieRok));
            RocznyNaStart = rocznyNaStart;
            // A null callback fails at construction rather than later, when a payment session is
            // first requested.
            ZalozSesje = zalozSesje ?? throw new ArgumentNullException(nameof(zalozSesje));
        }

        /// <summary>Text describing the monthly option.</summary>
        public string ZdanieMiesiac { get; }

        /// <summary>Text describing the yearly option.</summary>
        public string ZdanieRok { get; }

        /// <summary>Whether the yearly option is preselected.</summary>
        public bool RocznyNaStart { get; }

        /// <summary>Starts a payment session for the chosen period.</summary>
        public Func<string, CancellationToken, Task<WynikZmianyOkresu>> ZalozSesje { get; }
    }
}
