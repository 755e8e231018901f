// Stand-in for the Emgu.CV library (not served here): its named windows, on Windows Forms, and the
// Kinect's colour camera, which these machines lack, replayed from PNG files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        private static Dictionary<string, PictureBox> windows = new Dictionary<string, PictureBox>();
        private static int lastKey = -1;

        public static void cvNamedWindow(string name)
        {
            Form form = new Form { Text = name, KeyPreview = true, AutoSize = true };
            PictureBox box = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize };
            form.Controls.Add(box);
            form.KeyPress += (sender, e) => lastKey = e.KeyChar;
            windows[name] = box;
            form.Show();
        }

        public static void cvShowImage(string name, Image<Bgr, Byte> image)
        {
            windows[name].Image = image.Bitmap;
            windows[name].Invalidate();
        }

        /// <summary>
        /// Lets the windows handle their events for delay milliseconds; returns the key pressed
        /// then, or -1.
        /// </summary>
        public static int cvWaitKey(int delay)
        {
            lastKey = -1;
            Stopwatch waited = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(1);
            } while (waited.ElapsedMilliseconds < delay);
            return lastKey;
        }
    }

    /// <summary>
    /// The camera: replays the PNG files of the folder that KINECT_FRAMES names, in name order and
    /// over and over, one every 33 ms as the 30 fps camera gives them.
    /// </summary>
    public class Capture
    {
        private static long FRAME_PERIOD = 33; // ms
        private List<Bitmap> frames;
        private int next = 0;
        private Stopwatch clock = Stopwatch.StartNew();
        private long due = 0;

        public Capture()
        {
            string folder = Environment.GetEnvironmentVariable("KINECT_FRAMES");
            frames = Directory.GetFiles(folder, "*.png").OrderBy(f => f, StringComparer.Ordinal)
                              .Select(f => new Bitmap(f)).ToList();
        }

        public Image<Bgr, Byte> QueryFrame()
        {
            long wait = due - clock.ElapsedMilliseconds;
            if (wait > 0)
                Thread.Sleep((int)wait);
            due = Math.Max(due, clock.ElapsedMilliseconds) + FRAME_PERIOD;
            Image<Bgr, Byte> frame = new Image<Bgr, Byte>(frames[next]);
            next = (next + 1) % frames.Count;
            return frame;
        }
    }
}
