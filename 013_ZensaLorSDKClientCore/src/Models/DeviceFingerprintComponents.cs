namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>
/// Hardware components used to generate the device fingerprint.
/// </summary>
public class DeviceFingerprintComponents
{
    /// <summary>
    /// Every component may be null when it could not be read.
    /// </summary>
    public string? CpuId { get; set; }
    public string? MotherboardSerial { get; set; }
    public string? MacAddress { get; set; }
    public string? DiskSerial { get; set; }
    public string? WindowsProductId { get; set; }
}
