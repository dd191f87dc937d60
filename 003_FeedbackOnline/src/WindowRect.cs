/*
 * Holds the four edges of a rectangle as integer pixel coordinates.
 */
using System.Windows.Forms;

namespace FeedbackOnline
{
    public struct WindowRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

   
}
