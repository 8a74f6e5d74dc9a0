using Lumisoft.Diagnostics;

namespace Metatogger.Business;

// The program's ExceptionLogger derives from the WPF logger (screenshots), which cannot load here; the code under test
// only needs an exception logger, so this one posts nowhere.
internal sealed class ExceptionLogger() : ExceptionLoggerBase(new Uri("http://127.0.0.1:9/"), "Metatogger.Tests")
{
	public static ExceptionLogger Instance { get; } = new();

	protected override bool IsPostable(Exception ex, bool isCritical) => false;
}
