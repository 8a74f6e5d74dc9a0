using System;

namespace Priretia.MigrationAssistant.Sfera.Repositories;

/// <summary>
/// Edycja odrzucona, bo kartotekę ma już otwartą inna sesja GT.
/// </summary>
public sealed class KartotekaZajetaException : InvalidOperationException
{
    public KartotekaZajetaException(int khId, string komunikatSfery)
        : base($"Kartoteka {khId} jest zajęta przez inną sesję GT: {komunikatSfery}")
    {
        // Also used by DokumentySfera for a document id.
        KhId = khId;
    }

    public int KhId { get; }
}
