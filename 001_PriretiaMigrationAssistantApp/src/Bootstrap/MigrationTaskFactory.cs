/*
 * Resolves migration tasks from the service provider, using the task type carried by each
 * descriptor as the lookup key, and throws instead of returning null when no usable task comes
 * back.
 */
using System;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.App.Bootstrap;

/// <summary>
/// Implementacja <see cref="IMigrationTaskFactory"/> opartą o <see cref="IServiceProvider"/>.
/// </summary>
public sealed class MigrationTaskFactory : IMigrationTaskFactory
{
    private readonly IServiceProvider _provider;

    public MigrationTaskFactory(IServiceProvider provider)
    {
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
    }

    public IMigrationTask Utworz(TaskDescriptor deskryptor)
    {
        if (deskryptor is null)
        {
            throw new ArgumentNullException(nameof(deskryptor));
        }

        // GetService yields null for an unregistered type, and the as-cast yields null for an
        // instance that is not an IMigrationTask, so both cases reach the exception below.
        IMigrationTask? zadanie = _provider.GetService(deskryptor.TypZadania) as IMigrationTask;
        if (zadanie is null)
        {
            throw new InvalidOperationException(
                $"Zadanie {deskryptor.Id} ({deskryptor.TypZadania.Name}) nie jest zarejestrowane w kontenerze " +
                "albo brakuje mu zależności.");
        }

        return zadanie;
    }
}
