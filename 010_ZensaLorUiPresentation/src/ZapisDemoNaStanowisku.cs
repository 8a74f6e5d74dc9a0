using System;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Wynik próby zapisania demo na tym stanowisku, żeby okno mogło przy każdym wyniku pokazać
/// inny napis.
/// </summary>
public sealed class WynikZapisuDemo
{
    private WynikZapisuDemo(SposobZapisuDemo sposob, string? odmowa)
    {
        Sposob = sposob;
        Odmowa = odmowa;
    }

    public SposobZapisuDemo Sposob { get; }

    /// <summary>Powód, dla którego aktywacja się nie udała.</summary>
    public string? Odmowa { get; }

    internal static WynikZapisuDemo Aktywowane() => new(SposobZapisuDemo.Aktywowane, null);

    /// <summary>Aktywacja się nie udała, ale licencja pobrana z serwera jest ważna.</summary>
    internal static WynikZapisuDemo BezAktywacji(string? odmowa)
        => new(SposobZapisuDemo.ZapisaneBezAktywacji, odmowa);

    internal static WynikZapisuDemo Nie(string? odmowa) => new(SposobZapisuDemo.NieZapisane, odmowa);
}

/// <summary>
/// Zapis demo na tym stanowisku: najpierw aktywacja, a gdy ta się nie uda — pobranie i zapisanie
/// licencji z serwera.
/// </summary>
public static class ZapisDemoNaStanowisku
{
    /// <summary>
    /// Odmowa serwera nie jest wyjątkiem — wynik niesie jej powód.
    /// </summary>
    public static async Task<WynikZapisuDemo> ZapiszAsync(
        ILicenseClient klient, string klucz, string? nip, string? nazwaBazy, string? programInsert,
        CancellationToken anulowanie = default)
    {
        if (klient == null) throw new ArgumentNullException(nameof(klient));
        // Without a key there is nothing to activate or fetch, so no server call is made.
        if (string.IsNullOrWhiteSpace(klucz))
        {
            return WynikZapisuDemo.Nie("Serwer nie oddał klucza licencji demo.");
        }

        string? odmowa;
        try
        {
            // Activation comes first; only its failure leads to the fallback fetch below.
            var udostepnienie = await klient
                .ActivateLicenseAsync(klucz, nip, nazwaBazy, programInsert, anulowanie)
                .ConfigureAwait(false);
            // A refusal without an exception keeps the server's message as the reason.
            if (udostepnienie.Success) return WynikZapisuDemo.Aktywowane();
            odmowa = ZdaniaOdmowy.Aktywacja(udostepnienie.Message);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (TransportException ex)
        {
            // brak łączności z serwerem
            odmowa = ZdaniaAwarii.Lacznosc(ex);
        }
        catch (LicenseException ex)
        {
            odmowa = ZdaniaOdmowy.Aktywacja(ex.Message, ex.ErrorCode);
        }
        catch (Exception ex)
        {
            odmowa = ex.Message;
        }

        // aktywacja się nie udała — sprawdzamy, czy licencja z serwera i tak jest ważna
        try
        {
            // The fallback runs after every failure, including a lost connection, and its reason
            // is carried into the result.
            var werdykt = await klient
                .FetchAndCacheLicenseAsync(klucz, nip, anulowanie)
                .ConfigureAwait(false);
            return werdykt.IsValid
                ? WynikZapisuDemo.BezAktywacji(odmowa)
                : WynikZapisuDemo.Nie(odmowa ?? MapowanieStanu.ZdanieStanu(werdykt));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // A failed fallback keeps the activation reason, not the fallback's own error.
            return WynikZapisuDemo.Nie(odmowa);
        }
    }
}
