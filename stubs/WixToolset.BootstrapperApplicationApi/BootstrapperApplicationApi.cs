// Stand-in for WixToolset.BootstrapperApplicationApi (WiX v6 bootstrapper application API, not
// served here). It holds only the types and members that 011_PridefenInstallerBootstrapperApp
// uses. There is no Burn engine on this machine: ManagedBootstrapperApplication.Run connects to
// none and says so by throwing. The rest is the plain contract (interfaces, event arguments,
// enums) so that the installer UI builds and its logic runs against an engine a test provides.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public static class ManagedBootstrapperApplication
    {
        /// <summary>
        /// The real API connects to the bundle engine that started this process and then drives
        /// the application (OnCreate, then Run on its own thread). No engine can be had here.
        /// </summary>
        public static void Run(BootstrapperApplication application)
        {
            if (application is null) throw new ArgumentNullException(nameof(application));
            throw new InvalidOperationException(
                "No bundle engine to connect to: this build carries a stand-in of the WiX bootstrapper API. " +
                "The bootstrapper application runs only when started by its bundle on Windows.");
        }
    }

    public abstract class BootstrapperApplication
    {
        protected virtual void OnCreate(CreateEventArgs args) { }
        protected abstract void Run();
        protected virtual void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args) { }
        protected virtual void OnDetectComplete(DetectCompleteEventArgs args) { }
        protected virtual void OnPlanComplete(PlanCompleteEventArgs args) { }
        protected virtual void OnApplyBegin(ApplyBeginEventArgs args) { }
        protected virtual void OnExecutePackageBegin(ExecutePackageBeginEventArgs args) { }
        protected virtual void OnExecuteProgress(ExecuteProgressEventArgs args) { }
        protected virtual void OnError(ErrorEventArgs args) { }
        protected virtual void OnApplyComplete(ApplyCompleteEventArgs args) { }
    }

    public interface IEngine
    {
        bool ContainsVariable(string name);
        string GetVariableString(string name);
        void SetVariableString(string name, string value, bool formatted);
        string FormatString(string format);
        void Detect();
        void Plan(LaunchAction action, BundleScope scope);
        void Apply(IntPtr hwndParent);
        void Quit(int exitCode);
        void Log(LogLevel level, string message);
        void CloseSplashScreen();
    }

    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }
        Display Display { get; }
        BundleScope Scope { get; }
    }

    public enum LaunchAction { Unknown, Help, Layout, UnsafeUninstall, Uninstall, Cache, Install, Modify, Repair, UpdateReplace, UpdateReplaceEmbedded }

    public enum Display { Unknown, Embedded, None, Passive, Full }

    public enum BundleScope { Default, PerMachine, PerUser }

    public enum LogLevel { None, Standard, Verbose, Debug, Error }

    public class CreateEventArgs : EventArgs
    {
        public CreateEventArgs(IEngine engine, IBootstrapperCommand command) { Engine = engine; Command = command; }
        public IEngine Engine { get; }
        public IBootstrapperCommand Command { get; }
    }

    public class DetectRelatedBundleEventArgs : EventArgs
    {
        public DetectRelatedBundleEventArgs(string version) { Version = version; }
        public string Version { get; }
    }

    public class DetectCompleteEventArgs : EventArgs
    {
        public DetectCompleteEventArgs(int status) { Status = status; }
        public int Status { get; }
    }

    public class PlanCompleteEventArgs : EventArgs
    {
        public PlanCompleteEventArgs(int status) { Status = status; }
        public int Status { get; }
    }

    public class ApplyBeginEventArgs : EventArgs { }

    public class ExecutePackageBeginEventArgs : EventArgs
    {
        public ExecutePackageBeginEventArgs(string packageId) { PackageId = packageId; }
        public string PackageId { get; }
    }

    public class ExecuteProgressEventArgs : EventArgs
    {
        public ExecuteProgressEventArgs(int progressPercentage, int overallPercentage)
        {
            ProgressPercentage = progressPercentage;
            OverallPercentage = overallPercentage;
        }
        public int ProgressPercentage { get; }
        public int OverallPercentage { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(int errorCode, string errorMessage) { ErrorCode = errorCode; ErrorMessage = errorMessage; }
        public int ErrorCode { get; }
        public string ErrorMessage { get; }
    }

    public class ApplyCompleteEventArgs : EventArgs
    {
        public ApplyCompleteEventArgs(int status) { Status = status; }
        public int Status { get; }
    }
}
