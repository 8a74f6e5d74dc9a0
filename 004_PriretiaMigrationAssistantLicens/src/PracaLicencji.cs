using System;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Początek albo koniec pracy licencjonowania (np. łączenia z serwerem licencji).
/// </summary>
public sealed class PracaLicencji : EventArgs
{
    private PracaLicencji(bool trwa, string opis)
    {
        Trwa = trwa;
        Opis = opis;
    }

    public bool Trwa { get; }

    public string Opis { get; }

    public static PracaLicencji Start(string opis) => new PracaLicencji(true, opis);

    /// <summary>
    /// One shared instance. An end carries no description, so Opis is null.
    /// </summary>
    public static PracaLicencji Koniec { get; } = new PracaLicencji(false, null);
}
