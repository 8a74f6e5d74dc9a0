using System;

using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation;

/// <summary>
/// To, co panel "Zamówienie zakupu" zabiera z witryny: który produkt (po id)
/// i w którym poziomie.
/// </summary>
public sealed class ZamowienieZakupu
{
    /// <summary>
    /// The id must be positive, the same rule as for catalog details. Name and tier are required so
    /// that Opis never hits null.
    /// </summary>
    public ZamowienieZakupu(int idProduktu, string nazwaProgramu, PoziomOferty poziom)
    {
        if (idProduktu <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(idProduktu), "Zakup wymaga znanego produktu.");
        }

        IdProduktu = idProduktu;
        NazwaProgramu = nazwaProgramu ?? throw new ArgumentNullException(nameof(nazwaProgramu));
        Poziom = poziom ?? throw new ArgumentNullException(nameof(poziom));
    }

    public int IdProduktu { get; }

    public string NazwaProgramu { get; }

    public PoziomOferty Poziom { get; }

    /// <summary>Nazwa programu i nazwa poziomu.</summary>
    public string Opis => NazwaProgramu + " " + Poziom.Nazwa;
}
