/*
 * Reports which .NET runtime the process is running on. Checks for .NET 5 and later share one
 * helper that compares the runtime's major version against a minimum.
 */
using DevExpress.Data.Utils;

namespace DevExpress.Xpf.Core.Utils {
    public static class NetVersionDetector {
        /// <summary>
        /// The extension overloads ignore their receiver, so any object, even null, works as the
        /// receiver.
        /// </summary>
        public static bool IsNet452(this object This) { return IsNet452(); }
        public static bool IsNet452() { return Editors.Helpers.Net45Detector.IsNet45(); }
        public static bool IsNet462(this object This) { return IsNet462(); }
        public static bool IsNet462() { return Editors.Helpers.Net462Detector.IsNet462(); }
        public static bool IsNetCore3(this object This) { return IsNetCore3(); }
        public static bool IsNetCore3() { return FrameworkVersions.IsNetCore3AndAbove(); }
        public static bool IsNet5(this object This) { return IsNet5(); }
        public static bool IsNet5() { return IsVersion(5); }
        public static bool IsNet6AndGreater() => IsVersion(6);
        public static bool IsNet7() => IsVersion(7);
        public static bool IsNet8() => IsVersion(8);
        public static bool IsNet9() => IsVersion(9);
        /// <summary>
        /// A minimum, not an exact match: a runtime with major 8 gives true for IsVersion(6) and
        /// IsVersion(8), false for IsVersion(9). If no version is reported, the result is false.
        /// </summary>
        static bool IsVersion(int major) {
            FrameworkVersion version = FrameworkInfoHelper.GetFrameworkInfo().Version;
            return version != null && version.Major >= major;
        }
    }
}
