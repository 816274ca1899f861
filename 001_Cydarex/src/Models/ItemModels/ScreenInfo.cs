/*
 * Records screen width and height with a ScreenSize category; the constructor sets all three, and
 * they stay writable afterwards.
 */
using Cydarex.Enums;

namespace Cydarex.Models.ItemModels
{
    public class ScreenInfo
    {
        public ScreenInfo(int width, int height, ScreenSize screenSize)
        {
            ScreenSize = screenSize;
            Width = width;
            Height = height;
        }

        public ScreenSize ScreenSize { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
