namespace ZensaLor.SDK.Client.Core.Core;

/// <summary>Środowisko serwera licencji.</summary>
public enum SrodowiskoLicencji { Staging, Produkcja }
