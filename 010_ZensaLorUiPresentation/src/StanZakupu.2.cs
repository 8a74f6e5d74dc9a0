using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Presentation.Podstawy;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Lista dodatków, które można jeszcze kupić, bez pozycji należących do programów już posiadanych.
/// Kliknięcie otwiera stronę dodatku w przeglądarce.
/// </summary>
public sealed class StanZakupu : ObiektObserwowalny, IDisposable
{
    private readonly IKatalogOfert _katalog;
    private readonly IOtwieraczAdresu _otwieracz;
    private readonly HashSet<string> _posiadane;

    private string? _komunikat;
    private bool _pobranoChocRaz;

    /// <param name="posiadaneProgramy">programy już posiadane — nie pokazujemy ich w ofercie.
    /// Porównujemy je z nazwą programu i z symbolem pozycji.</param>
    public StanZakupu(IKatalogOfert katalog, IOtwieraczAdresu otwieracz,
                      IEnumerable<string>? posiadaneProgramy = null)
    {
        _katalog = katalog ?? throw new ArgumentNullException(nameof(katalog));
        _otwieracz = otwieracz ?? throw new ArgumentNullException(nameof(otwieracz));
        // Matching ignores case and the entries are trimmed, so " Kadry " and "kadry" count as the
        // same owned program; blank names are skipped.
        _posiadane = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (posiadaneProgramy != null)
        {
            foreach (var nazwa in posiadaneProgramy)
            {
                if (!string.IsNullOrWhiteSpace(nazwa)) _posiadane.Add(nazwa.Trim());
            }
        }

        Wczytaj = new Polecenie(WczytajAsync);
        // Trwa only forwards the command's state, so the change has to be raised here or bindings
        // to Trwa would never refresh.
        Wczytaj.StanTrwaniaZmieniony += (_, _) => Zglos(nameof(Trwa));
    }

    public Polecenie Wczytaj { get; }
    public bool Trwa => Wczytaj.Trwa;

    public ObservableCollection<PozycjaOferty> Pozycje { get; } = new();

    public string? Komunikat
    {
        get => _komunikat;
        private set => Ustaw(ref _komunikat, value);
    }

    /// <summary>Serwer nic nie ma do pokazania i to nie jest awaria. Przed pierwszym pobraniem
    /// pusta lista nie znaczy jeszcze nic.</summary>
    public bool MaWszystko => _pobranoChocRaz && Pozycje.Count == 0 && Komunikat == null && !Trwa;

    /// <summary>
    /// Otwiera stronę dodatku w przeglądarce.
    /// </summary>
    public void Otworz(PozycjaOferty pozycja)
    {
        if (pozycja == null) throw new ArgumentNullException(nameof(pozycja));
        // Clears any earlier message so a previous failure does not linger after a new click.
        Komunikat = null;

        // dodatek bez strony — komunikat zamiast niczego
        if (!pozycja.MaStrone)
        {
            Komunikat = "Ten dodatek nie ma jeszcze strony z opisem. Napisz do nas na pomoc@dodatki.example — " +
                        "opowiemy, co robi i ile kosztuje.";
            return;
        }

        // A false return from the opener is reported with the address, so the user can still copy
        // it by hand.
        if (!_otwieracz.Otworz(pozycja.AdresStrony))
        {
            Komunikat = "Nie udało się otworzyć przeglądarki. Adres strony: " + pozycja.AdresStrony;
        }
    }

    public void Dispose() => Wczytaj.Dispose();

    /// <summary>
    /// Porównujemy po nazwie programu i po symbolu.
    /// </summary>
    private bool Posiadany(PozycjaOferty pozycja) =>
        _posiadane.Contains(pozycja.NazwaProgramu) ||
        (!string.IsNullOrWhiteSpace(pozycja.Symbol) && _posiadane.Contains(pozycja.Symbol));

    private async Task WczytajAsync(CancellationToken anulowanie)
    {
        Komunikat = null;
        try
        {
            var oferta = await _katalog.PobierzAsync(anulowanie).ConfigureAwait(true);
            // The catalogue may return after cancellation; stopping here keeps a cancelled load
            // from replacing the list.
            anulowanie.ThrowIfCancellationRequested();

            // The list is cleared only after a successful fetch, so a failed load leaves the
            // previous offer on screen next to the message.
            Pozycje.Clear();
            foreach (var pozycja in oferta)
            {
                if (pozycja == null) continue;
                if (Posiadany(pozycja)) continue;
                Pozycje.Add(pozycja);
            }
            // Set only on success, so MaWszystko stays false until at least one load has finished
            // without error.
            _pobranoChocRaz = true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown before the general catch so it never turns into an error
            // message.
            throw;
        }
        catch (Exception ex)
        {
            Komunikat = ZdaniaAwarii.Zdanie("wczytywania oferty", ex);
        }
        finally
        {
            // MaWszystko is computed and raises no change itself, so it is announced on every
            // exit, success or failure.
            Zglos(nameof(MaWszystko));
        }
    }
}
