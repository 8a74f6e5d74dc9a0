using System.Text.Json;
using Lumisoft.Diagnostics;
using Lumisoft.OS;
using Xunit;

namespace Lumisoft.Tests;

public class BugReportTests
{
	private static Exception Thrown()
	{
		try
		{
			throw new InvalidOperationException("broken <tag> é");
		}
		catch (Exception ex)
		{
			return ex;
		}
	}

	// A crash report is sent as JSON and read back by the receiving side. (Built from its parts: capturing the
	// threads needs the runtime's debugging library, which this machine's runtime does not ship.)
	[Fact]
	public void ReportRoundTripsThroughJson()
	{
		var report = new BugReport(DateTimeOffset.Now, "Tagger", "1.2.3.4", Guid.NewGuid(), Guid.NewGuid(),
			new ExceptionData(Thrown(), isUnhandled: true), new EnvironmentData(), [], [], [1, 2, 3]);

		BugReport read = BugReport.FromJson(report.AsJson());

		Assert.Equal(report.ReferenceId, read.ReferenceId);
		Assert.Equal("Tagger", read.SoftwareName);
		Assert.Equal("1.2.3.4", read.SoftwareVersion);
		Assert.Equal([1, 2, 3], read.Screenshot);
		Assert.Equal(report.AsIndentedJson(), read.AsIndentedJson());
		// Relaxed escaping keeps the message readable.
		Assert.Contains("broken <tag> é", report.AsJson());
		Assert.NotEqual(report.AsJson(), report.AsIndentedJson());
	}

	[Fact]
	public void IncompleteReportIsRejected()
	{
		var json = JsonSerializer.Serialize(new { SoftwareName = "Tagger" });

		Assert.Throws<JsonException>(() => BugReport.FromJson(json));
	}
}

public class SleepInhibitorTests
{
	// Files being saved hold the inhibitor; quitting is refused until each hold is released.
	[Fact]
	public void InhibitedUntilEveryRequestIsReleased()
	{
		SleepInhibitor inhibitor = SleepInhibitor.Instance;

		Assert.True(inhibitor.KeepAwake());
		Assert.True(inhibitor.KeepAwake());
		Assert.True(inhibitor.AllowSleep());
		Assert.True(inhibitor.IsInhibited);
		Assert.True(inhibitor.AllowSleep());
		Assert.False(inhibitor.IsInhibited);
		// A release without a request is refused and does not go below zero.
		Assert.False(inhibitor.AllowSleep());
		Assert.True(inhibitor.KeepAwake());
		Assert.True(inhibitor.IsInhibited);
		inhibitor.AllowSleep();
	}
}
