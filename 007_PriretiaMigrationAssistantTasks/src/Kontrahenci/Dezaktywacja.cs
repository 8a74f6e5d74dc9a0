/*
 * Carries out one card's deactivation in the chosen mode and returns a skip reason or null. The
 * Dezaktywuj mode writes through the SQL command interface, and every other mode writes through
 * the Sfera repository. Both paths add a note to the undo log when one is present.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Data.GtCommands;
using Priretia.MigrationAssistant.Sfera.Repositories;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    /// <summary>
    /// Wykonanie dezaktywacji kartoteki wybranym trybem — wspólne dla zadań dezaktywacji
    /// kontrahentów.
    /// <para>
    /// Zwraca powód pominięcia (<c>null</c> = kartoteka skutecznie zmieniona). Wyjątki zapisu
    /// Sferą (np. kartoteka zajęta przez inną sesję GT) wychodzą stąd do wywołującego.
    /// </para>
    /// </summary>
    internal static class Dezaktywacja
    {
        public static async Task<string> WykonajAsync(ITaskContext ctx,
            IKontrahenciZapis zapis, IKontrahenciSfera sfera, int khId, TrybDezaktywacji tryb,
            string nazwaFlagi, string dopisekDoUndo, CancellationToken ct)
        {
            if (ctx == null)
            {
                throw new ArgumentNullException(nameof(ctx));
            }

            if (tryb == TrybDezaktywacji.Dezaktywuj)
            {
                // Only JuzNieaktywna and BrakKartoteki become skip reasons; any other result falls
                // out of the switch and counts as a successful change.
                switch (await zapis.DezaktywujAsync(ctx.Sql, khId, ct).ConfigureAwait(false))
                {
                    case WynikDezaktywacji.JuzNieaktywna:
                        return "kartoteka była już nieaktywna";
                    case WynikDezaktywacji.BrakKartoteki:
                        return "kartoteki nie ma już w bazie";
                }

                if (!string.IsNullOrWhiteSpace(dopisekDoUndo))
                {
                    ctx.Undo?.DopiszKomentarz("kh_Id=" + khId.ToString(CultureInfo.InvariantCulture) + " · " + dopisekDoUndo);
                }
                return null;
            }

            // The Sfera call returns whether the card was active before the change, and that flag
            // always goes into the undo note as 1 or 0. The SQL path, by contrast, adds a note
            // only when dopisekDoUndo is non-blank.
            var bylAktywny = await sfera.DezaktywujAsync(ctx.Sfera, khId, tryb, nazwaFlagi, ct).ConfigureAwait(false);
            ctx.Undo?.DopiszKomentarz($"Sfera: kh_Id={khId.ToString(CultureInfo.InvariantCulture)}"
                + (string.IsNullOrWhiteSpace(dopisekDoUndo) ? string.Empty : " · " + dopisekDoUndo)
                + " · Aktywny przed zmianą = " + (bylAktywny ? "1" : "0"));
            return null;
        }
    }
}
