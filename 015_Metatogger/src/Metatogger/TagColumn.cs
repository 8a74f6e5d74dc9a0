/*
 * Enumerates tag fields, output path and filename, and audio file properties such as codec,
 * bitrate, sample rate and channels, in declaration order.
 */
namespace MetatOGGer
{
	public enum TagColumn
	{
		Artist,        
		Title,
		Album,
		Track,
		Date,
		Genre,
		Comment,
		Contact,
		Copyright,
		Description,
		ISRC,
		License,
		Location,
		Organization,
		Performer,
		Version,
		OtherTags,
		OutputPath,
		OutputFilename,
		X,
		Codec,
		Bitrate,
		InputFilename,
		InputPath,
		SampleRate,
		Duration,
		BitsSample,
		Channels
	};
} 
