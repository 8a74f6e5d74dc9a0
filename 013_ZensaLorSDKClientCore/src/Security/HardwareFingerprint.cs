/*
 * Cechy is the single Lazy computation behind both Generate and GetFingerprintHash, so both report
 * the same hash for the life of the process. Each reader (Wmi, MachineGuid, Plik, Mac) catches its
 * own exceptions and returns null. OdczytajCechy turns each null into an empty slot in the hashed
 * text. The MAC address goes into the components but not into the hash.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Security
{
    /// <summary>
    /// Odcisk stanowiska: skrót SHA-256 stałych cech maszyny. Na Windows cechy pochodzą z WMI
    /// (procesor, płyta główna, dysk) i z MachineGuid; poza Windows z /etc/machine-id. Nazwa
    /// komputera wchodzi zawsze. Cechy, których nie da się odczytać, są pomijane, więc odcisk
    /// powstaje na każdym systemie. Cechy czytane są raz na proces.
    /// </summary>
    public static class HardwareFingerprint
    {
        /// <summary>
        /// The Lazy built from a delegate uses the default thread-safety mode, so concurrent first
        /// calls run OdczytajCechy once.
        /// </summary>
        private static readonly Lazy<(DeviceFingerprintComponents Skladowe, string Skrot, bool Vm, string? RodzajVm)> Cechy =
            new Lazy<(DeviceFingerprintComponents, string, bool, string?)>(OdczytajCechy);

        /// <summary>Buduje odcisk bieżącego stanowiska.</summary>
        public static DeviceFingerprint Generate()
        {
            var cechy = Cechy.Value;
            // Only HardwareId and the components come from the cached reading. MachineName, the OS
            // description, architecture and runtime version are read again on every call.
            return new DeviceFingerprint
            {
                HardwareId = cechy.Skrot,
                MachineName = Environment.MachineName,
                OperatingSystem = RuntimeInformation.OSDescription,
                Architecture = RuntimeInformation.OSArchitecture.ToString(),
                DotNetVersion = Environment.Version.ToString(),
                IsVirtualMachine = cechy.Vm,
                VirtualMachineType = cechy.RodzajVm,
                Components = new DeviceFingerprintComponents
                {
                    CpuId = cechy.Skladowe.CpuId,
                    MotherboardSerial = cechy.Skladowe.MotherboardSerial,
                    MacAddress = cechy.Skladowe.MacAddress,
                    DiskSerial = cechy.Skladowe.DiskSerial,
                    WindowsProductId = cechy.Skladowe.WindowsProductId
                }
            };
        }

        /// <summary>Sam skrót odcisku (to samo co <see cref="DeviceFingerprint.HardwareId"/>).</summary>
        public static string GetFingerprintHash() => Cechy.Value.Skrot;

        private static (DeviceFingerprintComponents, string, bool, string?) OdczytajCechy()
        {
            var skladowe = new DeviceFingerprintComponents();
            bool windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            if (windows)
            {
                skladowe.CpuId = Wmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
                skladowe.MotherboardSerial = Wmi("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");
                skladowe.DiskSerial = Wmi("SELECT SerialNumber FROM Win32_DiskDrive", "SerialNumber");
                // On Windows the registry MachineGuid goes into the WindowsProductId slot.
                skladowe.WindowsProductId = MachineGuid();
            }
            else
            {
                // Off Windows, the CPU, board and disk slots stay null. /var/lib/dbus/machine-id
                // is read only when /etc/machine-id is missing, empty or unreadable.
                skladowe.WindowsProductId = Plik("/etc/machine-id") ?? Plik("/var/lib/dbus/machine-id");
            }

            // The MAC is read on every platform but is left out of the text built below.
            skladowe.MacAddress = Mac();

            // The slot positions are fixed. For example, machine "pc1" with only MachineGuid "abc"
            // gives "PC1||||abc", and a missing feature leaves its slot empty instead of shifting
            // the others. Upper-casing the name means a change in letter case alone does not
            // change the hash.
            string zrodlo = string.Join("|",
                Environment.MachineName.ToUpperInvariant(),
                skladowe.CpuId ?? string.Empty,
                skladowe.MotherboardSerial ?? string.Empty,
                skladowe.DiskSerial ?? string.Empty,
                skladowe.WindowsProductId ?? string.Empty);

            string skrot;
            using (var sha = SHA256.Create())
            {
                // The result is 64 upper-case hex digits.
                skrot = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(zrodlo)));
            }

            // Virtual-machine detection runs only on Windows, and the VM type is asked for only
            // when a VM was detected.
            bool vm = windows && VirtualMachineDetector.IsRunningInVirtualMachine();
            return (skladowe, skrot, vm, vm ? VirtualMachineDetector.GetVirtualMachineType() : null);
        }

        private static string? Wmi(string zapytanie, string pole)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(zapytanie))
                {
                    // The first object with a non-empty trimmed value wins, so on a machine with
                    // several disks the order of the WMI results decides which serial is used.
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string? wartosc = obj[pole]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(wartosc))
                        {
                            return wartosc;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Both a failed query and a query with no non-empty value return null.
            return null;
        }

        private static string? MachineGuid()
        {
            try
            {
#pragma warning disable CA1416
                // The CA1416 platform warning is suppressed here because the only caller reaches
                // this method inside its Windows branch.
                using var klucz = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                return klucz?.GetValue("MachineGuid")?.ToString();
#pragma warning restore CA1416
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string? Plik(string sciezka)
        {
            try
            {
                if (!System.IO.File.Exists(sciezka))
                {
                    return null;
                }

                string tresc = System.IO.File.ReadAllText(sciezka).Trim();
                // A file that is empty after trimming counts as missing, so the caller moves on to
                // its second path.
                return tresc.Length == 0 ? null : tresc;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string? Mac()
        {
            try
            {
                // Loopback adapters are skipped. Ordering by Id with ordinal comparison keeps the
                // choice stable between runs. An address such as "000000000000" is rejected
                // because Trim('0') leaves it empty.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .OrderBy(n => n.Id, StringComparer.Ordinal)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .FirstOrDefault(a => !string.IsNullOrEmpty(a) && a.Trim('0').Length > 0);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
