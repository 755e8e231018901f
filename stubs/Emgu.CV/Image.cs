// Stand-in for the Emgu.CV library (not served here): an image and the drawing structures that the
// project calls, on System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Emgu.CV.CvEnum
{
    public enum FONT
    {
        CV_FONT_HERSHEY_PLAIN
    }
}

namespace Emgu.CV.Structure
{
    public struct Bgr
    {
        public Color Color;

        public Bgr(double blue, double green, double red)
        {
            Color = Color.FromArgb((int)red, (int)green, (int)blue);
        }
    }

    public struct CircleF
    {
        public PointF Center;
        public float Radius;

        public CircleF(PointF center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }

    public struct MCvFont
    {
        public double VerticalScale;

        public MCvFont(CvEnum.FONT font, double hscale, double vscale)
        {
            VerticalScale = vscale;
        }
    }
}

namespace Emgu.CV
{
    using Emgu.CV.Structure;

    /// <summary>
    /// An image held as a 32-bit bitmap (24-bit ones draw nothing on X under Mono), each pixel in
    /// blue, green, red, unused byte order.
    /// </summary>
    public class Image<TColor, TDepth>
    {
        public Bitmap Bitmap { get; private set; }

        public Image(int width, int height)
        {
            Bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
        }

        public Image(Bitmap source) : this(source.Width, source.Height)
        {
            using (Graphics g = Graphics.FromImage(Bitmap))
                g.DrawImage(source, 0, 0, source.Width, source.Height);
        }

        public void Draw(CircleF circle, Bgr color, int thickness)
        {
            using (Graphics g = Graphics.FromImage(Bitmap))
            using (Pen pen = new Pen(color.Color, thickness))
                g.DrawEllipse(pen, circle.Center.X - circle.Radius, circle.Center.Y - circle.Radius,
                              2 * circle.Radius, 2 * circle.Radius);
        }

        /// <summary>
        /// Draws the text with its baseline starting at the given point.
        /// </summary>
        public void Draw(string message, ref MCvFont font, Point bottomLeft, Bgr color)
        {
            using (Graphics g = Graphics.FromImage(Bitmap))
            using (Font f = new Font(FontFamily.GenericSansSerif, (float)(11 * font.VerticalScale), GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(color.Color))
                g.DrawString(message, f, brush, bottomLeft.X, bottomLeft.Y - f.Height);
        }
    }
}
