/*
 * Carries the video content as a single string.
 */
namespace Cydarex.Models.Parameters
{
	public class VideoParam
	{
		public string VideoContent { get; set; }
	}
}
