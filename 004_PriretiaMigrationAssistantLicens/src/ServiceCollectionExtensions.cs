/*
 * Registers licensing as singletons: the given settings, one LicencjaPridefen behind
 * ILicencjaPridefen, and LimitZadanZLicencji as ILimitZadan. The container builds the limit with
 * that same licence instance.
 */
using System;
using Priretia.MigrationAssistant.Core.Licencje;
using Microsoft.Extensions.DependencyInjection;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Rejestracja licencjonowania w kontenerze DI.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddLicencjonowanie(
        this IServiceCollection services, UstawieniaLicencji ustawienia)
    {
        if (services is null) throw new ArgumentNullException(nameof(services));
        if (ustawienia is null) throw new ArgumentNullException(nameof(ustawienia));

        services.AddSingleton(ustawienia);
        // A factory is used so the instance is built from the passed settings object. The
        // container still disposes it, since it implements IDisposable.
        services.AddSingleton<ILicencjaPridefen>(_ => new LicencjaPridefen(ustawienia));
        services.AddSingleton<Priretia.MigrationAssistant.Core.Licencje.ILimitZadan, LimitZadanZLicencji>();

        return services;
    }
}
