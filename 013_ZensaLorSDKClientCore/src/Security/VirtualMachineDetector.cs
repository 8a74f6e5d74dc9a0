/*
 * Decides whether the process runs inside a virtual machine by querying WMI classes through
 * System.Management and searching the returned text for known hypervisor vendor and product
 * substrings. IsRunningInVirtualMachine runs six probes in a fixed order (processor, computer
 * system, BIOS, video controller, disk drive, SCSI controller) and stops at the first match, so
 * later queries are skipped once one succeeds. Each probe catches its own exceptions and reports
 * false, so an unavailable WMI class only removes that probe's evidence. GetVirtualMachineType
 * repeats the full detection and then names the vendor from the computer system manufacturer and
 * model alone. No state is kept between calls, and every call issues fresh WMI queries.
 */
using System;
using System.Linq;
using System.Management;

namespace ZensaLor.SDK.Client.Core.Security
{
    /// <summary>
    /// Wykrywa czy aplikacja działa w maszynie wirtualnej
    /// </summary>
    public static class VirtualMachineDetector
    {
        // Znane stringi identyfikujące VM
        private static readonly string[] VM_MANUFACTURERS = new[]
        {
            "VMware",
            "VirtualBox",
            "QEMU",
            "Xen",
            "Microsoft Corporation",  // Hyper-V
            "Parallels",
            "Oracle",
            "innotek",
            "Virtual"
        };

        /// <summary>
        /// Used only against Win32_ComputerSystem.Model; the BIOS and SCSI probes search with the
        /// manufacturer list instead, so entries such as "KVM" or "Bochs" count only when they
        /// appear in the computer system model.
        /// </summary>
        private static readonly string[] VM_MODELS = new[]
        {
            "VirtualBox",
            "VMware",
            "Virtual Machine",
            "KVM",
            "Bochs",
            "QEMU",
            "Xen",
            "Parallels"
        };

        /// <summary>
        /// Sprawdza czy aplikacja działa w maszynie wirtualnej
        /// </summary>
        /// <returns>true jeśli wykryto VM, false jeśli fizyczna maszyna</returns>
        public static bool IsRunningInVirtualMachine()
        {
            // Each probe already catches its own errors, so this handler only sees failures
            // outside them, and any exception reaching it yields false.
            try
            {
                // Metoda 1: Sprawdź opis/nazwę procesora
                if (CheckHypervisorPresence())
                    return true;

                // Metoda 2: Sprawdź manufacturer/model
                if (CheckManufacturerStrings())
                    return true;

                // Metoda 3: Sprawdź BIOS version
                if (CheckBiosVersion())
                    return true;

                // Metoda 4: Sprawdź video controller
                if (CheckVideoController())
                    return true;

                // Metoda 5: Sprawdź disk drive
                if (CheckDiskDrive())
                    return true;

                // Metoda 6: Sprawdź SCSI controller
                if (CheckScsiController())
                    return true;

                // Reached when none of the six probes matched or every one of them failed.
                return false;
            }
            catch
            {
                // Jeśli cokolwiek się nie uda, założ fizyczną maszynę (fail-safe)
                return false;
            }
        }

        /// <summary>
        /// Sprawdza, czy opis lub nazwa procesora wskazuje na wirtualizację
        /// </summary>
        private static bool CheckHypervisorPresence()
        {
            try
            {
                // The searcher is disposed by the using block after enumeration; the query selects
                // all columns, though only Description and Name are read.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Missing WMI values become empty strings so IndexOf never sees null; a
                        // single processor whose Description or Name contains "Virtual" in any
                        // case is enough.
                        string description = obj["Description"]?.ToString() ?? "";
                        string name = obj["Name"]?.ToString() ?? "";

                        // Szukaj "Virtual" w nazwie procesora
                        if (description.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            name.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Sprawdza manufacturer/model pod kątem znanych VM
        /// </summary>
        private static bool CheckManufacturerStrings()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Matching is case-insensitive and substring-based, so a manufacturer such
                        // as "innotek GmbH" hits the "innotek" entry and a model like "VMware
                        // Virtual Platform" hits "VMware".
                        string manufacturer = obj["Manufacturer"]?.ToString() ?? "";
                        string model = obj["Model"]?.ToString() ?? "";

                        // Sprawdź manufacturer
                        if (VM_MANUFACTURERS.Any(vm =>
                            manufacturer.IndexOf(vm, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            // The manufacturer list is tried first; the model list is consulted
                            // only when no manufacturer entry matched for this object.
                            return true;
                        }

                        // Sprawdź model
                        if (VM_MODELS.Any(vm =>
                            model.IndexOf(vm, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Sprawdza BIOS version/serial pod kątem VM
        /// </summary>
        private static bool CheckBiosVersion()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_BIOS"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string version = obj["Version"]?.ToString() ?? "";
                        string serial = obj["SerialNumber"]?.ToString() ?? "";
                        string smbios = obj["SMBIOSBIOSVersion"]?.ToString() ?? "";

                        // Version, serial number and SMBIOS version are joined so one search over
                        // the manufacturer list covers all three. "VBOX" is checked separately
                        // below because it is not in that list.
                        string biosInfo = version + " " + serial + " " + smbios;

                        // Sprawdź znane VM stringi
                        if (VM_MANUFACTURERS.Any(vm =>
                            biosInfo.IndexOf(vm, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            return true;
                        }

                        // VirtualBox ma swoje specyficzne stringi
                        if (biosInfo.IndexOf("VBOX", StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Sprawdza video controller (VMware, VirtualBox często mają specyficzne drivers)
        /// </summary>
        private static bool CheckVideoController()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_VideoController"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string name = obj["Name"]?.ToString() ?? "";
                        string processor = obj["VideoProcessor"]?.ToString() ?? "";

                        // Name and video processor are joined; the "Virtual" test already covers
                        // "VirtualBox", so any adapter text containing "Virtual" matches, as do
                        // "VMware", "QXL" and "Cirrus".
                        string vc = name + " " + processor;

                        // VMware Display adapter
                        if (vc.IndexOf("VMware", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            vc.IndexOf("VirtualBox", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            vc.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            vc.IndexOf("QXL", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            vc.IndexOf("Cirrus", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Sprawdza disk drive (VMware, VirtualBox często mają emulowane dyski)
        /// </summary>
        private static bool CheckDiskDrive()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string model = obj["Model"]?.ToString() ?? "";
                        string caption = obj["Caption"]?.ToString() ?? "";

                        // Model and caption are joined so each marker is searched once across
                        // both; e.g. a model reported as "QEMU HARDDISK" matches on "QEMU".
                        string disk = model + " " + caption;

                        // VirtualBox często ma specyficzne nazwy
                        if (disk.IndexOf("VBOX", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            disk.IndexOf("VMware", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            disk.IndexOf("QEMU", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            disk.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Sprawdza SCSI controller (VMware Paravirtual SCSI często używane w VM)
        /// </summary>
        private static bool CheckScsiController()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_SCSIController"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string name = obj["Name"]?.ToString() ?? "";
                        string manufacturer = obj["Manufacturer"]?.ToString() ?? "";

                        // Name and manufacturer are searched with the manufacturer list, so its
                        // broad "Virtual" entry also matches any controller name containing that
                        // word.
                        string scsi = name + " " + manufacturer;

                        // VMware SCSI często istnieje tylko w VM
                        if (VM_MANUFACTURERS.Any(vm =>
                            scsi.IndexOf(vm, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Zwraca typ VM jeśli wykryta
        /// </summary>
        public static string GetVirtualMachineType()
        {
            // Runs the full six-probe detection first, so this method costs those queries plus one
            // more, and returns null when nothing was detected.
            if (!IsRunningInVirtualMachine())
                return null;

            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string manufacturer = obj["Manufacturer"]?.ToString() ?? "";
                        string model = obj["Model"]?.ToString() ?? "";

                        // Tests run in this order and the first match wins. Only the manufacturer
                        // is used, except for VirtualBox (manufacturer or model) and Hyper-V (a
                        // manufacturer containing "Microsoft" together with a model containing
                        // "Virtual"). For example, "Microsoft Corporation" with model "Virtual
                        // Machine" gives "Hyper-V".
                        if (manufacturer.IndexOf("VMware", StringComparison.OrdinalIgnoreCase) >= 0)
                            return "VMware";

                        if (manufacturer.IndexOf("VirtualBox", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            model.IndexOf("VirtualBox", StringComparison.OrdinalIgnoreCase) >= 0)
                            return "VirtualBox";

                        if (manufacturer.IndexOf("QEMU", StringComparison.OrdinalIgnoreCase) >= 0)
                            return "QEMU/KVM";

                        if (manufacturer.IndexOf("Xen", StringComparison.OrdinalIgnoreCase) >= 0)
                            return "Xen";

                        if (manufacturer.IndexOf("Microsoft", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            model.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) >= 0)
                            return "Hyper-V";

                        if (manufacturer.IndexOf("Parallels", StringComparison.OrdinalIgnoreCase) >= 0)
                            return "Parallels";
                    }
                }
            }
            catch { }

            // Returned when detection succeeded through another probe, such as a disk or BIOS
            // match, but the computer system values name none of these vendors, or when this query
            // throws.
            return "Unknown VM";
        }
    }
}
