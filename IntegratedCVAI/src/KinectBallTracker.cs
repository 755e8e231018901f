/*
 * A background thread started by the constructor takes camera frames one after another, finds
 * orange blobs inside the field rectangle, and publishes the frame, the ball list and timing
 * statistics together under one lock. The caller polls HasNewResults, then reads getImage and
 * DetectedBalls. Reading the balls clears the flag, so each result is reported as new once.
 * Published images and lists are replaced by fresh objects each frame rather than changed in
 * place. Before the first frame, getImage gives a blank image and DetectedBalls an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Emgu.CV;
using Emgu.CV.Structure;

namespace CV
{
    /// <summary>
    /// Finds the ball in the Kinect's colour frames on a background thread and reports each one in
    /// field coordinates: X from 0 at RIGHT_FIELD to REAL_WIDTH at LEFT_FIELD, Y from 0 at
    /// BOTTOM_FIELD to REAL_HEIGHT at TOP_FIELD.
    /// </summary>
    public class KinectBallTracker
    {
        // The field's rectangle in the camera image, in pixels.
        public const int LEFT_FIELD = 40;
        public const int RIGHT_FIELD = 600;
        public const int TOP_FIELD = 80;
        public const int BOTTOM_FIELD = 400;
        // The field's size, as BallModel's FIELD_WIDTH and FIELD_HEIGHT.
        public const int REAL_WIDTH = 4700;
        public const int REAL_HEIGHT = 2675;
        private static int FRAME_WIDTH = 640;
        private static int FRAME_HEIGHT = 480;
        private static int ROLLING_FRAMES = 10;

        public string DebugWindowName = "Kinect Ball Tracker";
        public int StartingLine = 3;
        /// <summary>
        /// Counts frames taken from the camera, including one still being searched, and is written
        /// only by the frame thread.
        /// </summary>
        public int NumAssignedToProcessFrames { get; private set; }
        public double AverageFps { get; private set; }
        public double AverageRunLength { get; private set; }
        public double AvergeRunTime { get; private set; }
        public List<string> DebugOutput { get; private set; } = new List<string>();

        private bool debug;
        private Capture capture;
        private Stopwatch clock = Stopwatch.StartNew();
        private object resultLock = new object();
        private Image<Bgr, Byte> image = new Image<Bgr, Byte>(FRAME_WIDTH, FRAME_HEIGHT);
        private List<PointF> balls = new List<PointF>();
        private bool hasNewResults = false;
        private Queue<long> resultTimes = new Queue<long>();
        private Queue<long> runLengths = new Queue<long>();
        private long totalRunLength = 0;

        public KinectBallTracker(bool debug)
        {
            this.debug = debug;
            capture = new Capture();
            new Thread(ProcessFrames) { IsBackground = true }.Start();
        }

        public bool HasNewResults()
        {
            lock (resultLock)
                return hasNewResults;
        }

        public Image<Bgr, Byte> getImage()
        {
            lock (resultLock)
                return image;
        }

        public List<PointF> DetectedBalls()
        {
            lock (resultLock)
            {
                hasNewResults = false;
                return balls;
            }
        }

        private void ProcessFrames()
        {
            while (true)
            {
                Image<Bgr, Byte> frame = capture.QueryFrame();
                long captured = clock.ElapsedMilliseconds;
                NumAssignedToProcessFrames++;
                List<PointF> found = FindBalls(frame.Bitmap);
                long done = clock.ElapsedMilliseconds;
                // The lock makes the new frame, its balls, the flag and the statistics appear
                // together to HasNewResults, getImage and DetectedBalls.
                lock (resultLock)
                {
                    image = frame;
                    balls = found;
                    hasNewResults = true;
                    resultTimes.Enqueue(done);
                    runLengths.Enqueue(done - captured);
                    totalRunLength += done - captured;
                    // Both queues are trimmed together, so they always describe the same frames,
                    // at most 10.
                    if (resultTimes.Count > ROLLING_FRAMES)
                    {
                        resultTimes.Dequeue();
                        runLengths.Dequeue();
                    }
                    // FPS is the number of intervals over the time between the oldest and newest
                    // kept finishes. For example, 10 finishes spanning 300 ms give 9 * 1000 / 300
                    // = 30. With one finish there is no interval, so the value stays as it was,
                    // which is 0 at first.
                    if (resultTimes.Count > 1)
                        AverageFps = (resultTimes.Count - 1) * 1000.0 / (done - resultTimes.Peek());
                    AverageRunLength = runLengths.Average();
                    // This is a lifetime average over every frame since start, unlike the rolling
                    // AverageRunLength.
                    AvergeRunTime = (double)totalRunLength / NumAssignedToProcessFrames;
                    if (debug)
                    {
                        // Padded to the window's width, so a shorter line overwrites a longer one.
                        DebugOutput = new List<string> { string.Format("CV: {0} ball(s)", found.Count).PadRight(79) };
                        DebugOutput.AddRange(found.Select((p, i) => string.Format("  Ball {0}: ({1,7:0.0}, {2,7:0.0})", i, p.X, p.Y).PadRight(79)));
                        // Blank lines down to the AI's first row (8) clear what a frame with more balls wrote.
                        while (DebugOutput.Count < 8 - StartingLine)
                            DebugOutput.Add(new string(' ', 79));
                    }
                }
            }
        }

        /// <summary>
        /// Each separate blob of the ball's colour inside the field is one ball, at its centre.
        /// </summary>
        private static List<PointF> FindBalls(Bitmap frame)
        {
            // Format32bppRgb gives four bytes per pixel in blue, green, red, unused order, which
            // the colour test reads at i, i + 1 and i + 2.
            BitmapData data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            byte[] pixels = new byte[data.Stride * frame.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            frame.UnlockBits(data);

            int width = RIGHT_FIELD - LEFT_FIELD;
            int height = BOTTOM_FIELD - TOP_FIELD;
            bool[,] ball = new bool[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Rows are stepped by Stride, which can exceed four bytes times the width.
                    // Here x and y count from the field's top-left corner.
                    int i = (TOP_FIELD + y) * data.Stride + (LEFT_FIELD + x) * 4;
                    // The ball is orange: much red, some green, little blue.
                    ball[x, y] = pixels[i + 2] > 200 && pixels[i + 1] > 80 && pixels[i + 1] < 190 && pixels[i] < 80;
                }
            }

            List<PointF> found = new List<PointF>();
            // An explicit stack, reused for every blob, does the flood fill without recursion, so
            // even a field-sized blob cannot overflow the call stack.
            Stack<Point> blob = new Stack<Point>();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (!ball[x, y])
                        continue;
                    // Clearing a pixel as it is pushed puts each pixel on the stack at most once,
                    // so the fill ends and no pixel joins two blobs.
                    ball[x, y] = false;
                    blob.Push(new Point(x, y));
                    double sumX = 0, sumY = 0;
                    int count = 0;
                    while (blob.Count > 0)
                    {
                        Point p = blob.Pop();
                        sumX += p.X;
                        sumY += p.Y;
                        count++;
                        foreach (Point n in new[] { new Point(p.X - 1, p.Y), new Point(p.X + 1, p.Y), new Point(p.X, p.Y - 1), new Point(p.X, p.Y + 1) })
                        {
                            // Only four neighbours are checked, so pixels touching at a corner
                            // alone form separate blobs.
                            if (n.X >= 0 && n.X < width && n.Y >= 0 && n.Y < height && ball[n.X, n.Y])
                            {
                                ball[n.X, n.Y] = false;
                                blob.Push(n);
                            }
                        }
                    }
                    // Inverse of Program.translateCoords.
                    found.Add(new PointF((float)((width - sumX / count) * REAL_WIDTH / width),
                                         (float)((height - sumY / count) * REAL_HEIGHT / height)));
                }
            }
            // Centres are mirrored from field pixels to field units. In the 560 by 320 field, a
            // centre at (140, 80) gives ((560 - 140) * 4700 / 560, (320 - 80) * 2675 / 320) =
            // (3525, 2006.25). Balls are listed in the order their first pixel is met, row by row.
            return found;
        }
    }
}
