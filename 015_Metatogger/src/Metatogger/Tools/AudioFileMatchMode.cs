/*
 * Criteria for pairing audio files: by duration, title or order.
 */
namespace Metatogger.Tools;

public enum AudioFileMatchMode
{
    Duration,
    Title,
    Order
}
