/*
 * Each image getter builds a new 16x16 bitmap with a one-pixel grey border, so every tool strip
 * button gets its own instance and all of them look alike.
 */
using System.Drawing;

namespace Brarito.HardwareServices.KernelExtension.Properties
{
    /// <summary>
    /// The tool strip images of the preference pages: blank 16x16 placeholders with a grey frame.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Refresh { get { return Blank(); } }
        internal static Bitmap Plus { get { return Blank(); } }
        internal static Bitmap Minus { get { return Blank(); } }
        internal static Bitmap Edit { get { return Blank(); } }
        internal static Bitmap Execute { get { return Blank(); } }
        internal static Bitmap Clean { get { return Blank(); } }
        internal static Bitmap SaveAs { get { return Blank(); } }
        internal static Bitmap Open { get { return Blank(); } }

        private static Bitmap Blank()
        {
            var image = new Bitmap(16, 16);
            // The Graphics is disposed before the bitmap is returned; the bitmap itself is left to
            // whoever called the getter.
            using (var graphics = Graphics.FromImage(image))
            {
                // A 15 by 15 rectangle drawn from 0,0 covers pixels 0 through 15, which is the
                // outermost row and column on each side.
                graphics.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
            }
            return image;
        }
    }
}
