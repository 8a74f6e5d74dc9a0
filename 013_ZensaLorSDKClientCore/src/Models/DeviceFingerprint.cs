/*
 * Holds a machine's hardware identifier together with its name, operating system, architecture and
 * runtime details. It also records virtual-machine flags and, optionally, the individual hardware
 * parts in DeviceFingerprintComponents.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Odcisk sprzętowy urządzenia identyfikujący maszynę.
    /// </summary>
    public class DeviceFingerprint
    {
        public string HardwareId { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        public string OperatingSystem { get; set; } = string.Empty;
        public string Architecture { get; set; } = string.Empty;
        public string DotNetVersion { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the UTC time at construction; assigning a value replaces it.
        /// </summary>
        public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;
        public string? ProgramVersion { get; set; }
        public bool IsVirtualMachine { get; set; }
        public string? VirtualMachineType { get; set; }
        /// <summary>
        /// Null when the individual parts are not supplied; each part inside is nullable as well.
        /// </summary>
        public DeviceFingerprintComponents? Components { get; set; }
    }

    /// <summary>
    /// Składowe identyfikatora sprzętowego.
    /// </summary>
    public class DeviceFingerprintComponents
    {
        public string? CpuId { get; set; }
        public string? MotherboardSerial { get; set; }
        public string? MacAddress { get; set; }
        public string? DiskSerial { get; set; }
        public string? WindowsProductId { get; set; }
    }
}
