using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Sfera.Repositories;

/// <summary>
/// Pomocnicze odczyty właściwości COM. Właściwości obiektu COM zwracają obiekty
/// (wartości wariantowe), które przy bezpośrednim rzutowaniu w .NET padają, jeżeli
/// ich typ nie zgadza się dokładnie. Tu odczyt przechodzi przez Convert.*, a null
/// daje wartość domyślną.
/// </summary>
internal static class SferaDostep
{
    public static IAplikacjaHandlowa Aplikacja(ISferaSession sesja)
    {
        if (sesja is null) throw new ArgumentNullException(nameof(sesja));
        // Only the concrete SferaSession carries the application object. Any other session
        // implementation is rejected here.
        if (sesja is not SferaSession s)
        {
            throw new InvalidOperationException(
                $"Repozytorium Sfery wymaga sesji {nameof(SferaSession)}, a dostało " +
                $"{sesja.GetType().Name}.");
        }
        return s.Aplikacja;
    }

    /// <summary>Wartość logiczna wariantu; null daje false.</summary>
    public static bool Prawda(object? wartoscVariant)
    {
        if (wartoscVariant is null) return false;
        return Convert.ToBoolean(wartoscVariant, CultureInfo.InvariantCulture);
    }

    public static string Tekst(object? wartoscVariant)
        => wartoscVariant is null
            ? "(null)"
            : Convert.ToString(wartoscVariant, CultureInfo.InvariantCulture);

    public static decimal Kwota(object? wartoscVariant)
    {
        // A null variant yields 0, so a missing balance reads as zero rather than failing.
        if (wartoscVariant is null) return 0m;
        return Convert.ToDecimal(wartoscVariant, CultureInfo.InvariantCulture);
    }

    public static int Liczba(object? wartoscVariant)
    {
        // A null id reads as 0. Callers treat 0 or less as "no subject".
        if (wartoscVariant is null) return 0;
        return Convert.ToInt32(wartoscVariant, CultureInfo.InvariantCulture);
    }

    public static DateTime Data(object? wartoscVariant)
    {
        // Database nulls arrive as DBNull, and both DBNull and null yield DateTime default.
        if (wartoscVariant is null or DBNull) return default;
        return wartoscVariant is DateTime data
            ? data
            : Convert.ToDateTime(wartoscVariant, CultureInfo.InvariantCulture);
    }

    public static LiniaErp Linia(ISferaSession sesja)
        => sesja is SferaSession s ? s.Linia : LiniaErp.Nieznana;

    /// <summary>Odróżnia spór o ZABLOKOWANIE dokumentu (klasa poprawna, zapis nietknięty —
    /// ponowienie kroku po chwili jest uczciwe) od zwykłego stopu kroku.</summary>
    public static bool Zajety(Exception ex)
    {
        // The match is on message text only. Any message containing "zajęt", "ins_Ident" or
        // "blokad", in any case, counts as a busy record, even one from a different failure.
        if (ex is null) return false;
        var wiadomosc = ex.Message ?? string.Empty;
        // Komunikat o zajętej kartotece, o ins_Ident albo o blokadzie.
        return wiadomosc.IndexOf("zajęt", StringComparison.CurrentCultureIgnoreCase) >= 0 ||
               wiadomosc.IndexOf("ins_Ident", StringComparison.OrdinalIgnoreCase) >= 0 ||
               wiadomosc.IndexOf("blokad", StringComparison.CurrentCultureIgnoreCase) >= 0;
    }

    public static void Zwolnij(object? obiektCom)
    {
        // Non-COM objects and nulls are ignored. After release the RCW count drops, and the object
        // must not be used again from this code.
        if (obiektCom is not null && Marshal.IsComObject(obiektCom))
        {
            Marshal.ReleaseComObject(obiektCom);
        }
    }
}
