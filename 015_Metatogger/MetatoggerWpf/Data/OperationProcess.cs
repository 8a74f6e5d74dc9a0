namespace Metatogger.Data
{
	/// <summary>
	/// The long operations the main window shows progress for, and the edition names given to the history.
	/// </summary>
	public enum OperationProcess
	{
		OpenItems,
		SaveItems,
		TagFromFingerprint,
		GetLyrics,
		ComputeFingerprint,
		SearchDuplicates,
		CopyCovers,
		CheckUncheckItems,
		CancelChanges,
		RefreshExternalCoverDescription
	}
}
