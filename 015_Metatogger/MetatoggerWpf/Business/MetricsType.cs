namespace Metatogger.Business;

/// <summary>
/// What a usage metric is about.
/// </summary>
public enum MetricsType
{
	ApplicationSession,
	WorkspaceConfigurationChange,
	ExportData,
	AudioPlayer,
	ShowVisualChip,
	CopyCovers,
	SaveSession,
	TrashItems,
	CancelChanges,
	RemoveItems,
	TagFromFingerprint,
	AcoustidWebserviceCall,
	SaveItems,
	OpenItems,
	TagLyrics,
	LyricsWikiaWebserviceCall,
	ComputeFingerprint,
	SearchDuplicates
}
