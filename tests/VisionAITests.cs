/*
 * Tests the tracker and the AI on made-up input. Detect paints a green 640x480 frame with an
 * orange patch, saves it in a fresh temp folder, points KINECT_FRAMES there and polls the tracker
 * before reading detections. The second test feeds one ball state to the AI and checks its debug
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using AI_namespace;
using CV;
using FoosballPhysics;
using Xunit;

public class VisionAITests
{
    private static List<PointF> Detect(int ballPixels)
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        using (Bitmap frame = new Bitmap(640, 480))
        {
            using (Graphics g = Graphics.FromImage(frame))
                g.Clear(Color.FromArgb(30, 120, 40));
            // Pixels fill rows of five from (318, 238), so 25 give a 5x5 square centred on pixel
            // (320, 240).
            for (int i = 0; i < ballPixels; i++)
                frame.SetPixel(318 + i % 5, 238 + i / 5, Color.FromArgb(255, 140, 0));
            frame.Save(Path.Combine(dir, "frame.png"));
        }
        Environment.SetEnvironmentVariable("KINECT_FRAMES", dir);
        KinectBallTracker tracker = new KinectBallTracker(false);
        Stopwatch waited = Stopwatch.StartNew();
        // Polls every 5 ms; after five seconds it returns whatever the tracker holds instead of
        // failing.
        while (!tracker.HasNewResults() && waited.ElapsedMilliseconds < 5000)
            System.Threading.Thread.Sleep(5);
        return tracker.DetectedBalls();
    }

    [Fact]
    public void DetectsTheBallAtItsFieldPointAndNoneWithoutIt()
    {
        List<PointF> balls = Detect(25);
        Assert.Single(balls);
        // Compared to one decimal place.
        Assert.Equal(2350, balls[0].X, 1);
        Assert.Equal(1337.5, balls[0].Y, 1);
        Assert.Empty(Detect(0));
    }

    [Fact]
    public void RodsMeetTheReflectedCrossingOrFollowTheBall()
    {
        AI ai = new AI(true);
        ai.initialize();
        ai.setPosition(new BallState(2000, 2000, -1000, 1000, 0));
        Assert.True(ai.HasNewDebugOutput);
        List<string> lines = ai.DebugOutput;
        Assert.Contains("Goalie   rod at X  293.8: to Y 1643.8", lines[1]);
        Assert.Contains("Midfield rod at X 2056.3: to Y 2000.0", lines[3]);
        // After DebugOutput is read, the flag must be false.
        Assert.False(ai.HasNewDebugOutput);
    }
}
