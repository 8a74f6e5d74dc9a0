using System;

namespace Priretia.MigrationAssistant.Tasks.Wspolne;

/// <summary>Rekord jest już w stanie docelowym — wiersz zostaje pominięty, nie jest błędem.</summary>
public sealed class NicDoPoprawieniaException : InvalidOperationException
{
    public NicDoPoprawieniaException(string powod) : base(powod) { }
}
