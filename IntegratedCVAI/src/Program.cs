/*
 * Runs an endless loop that connects a Kinect ball tracker, a physics-based ball tracker and the
 * AI. Whenever the tracker reports new results, each detected ball point goes to the physics
 * tracker and frame-rate and lag figures are printed on console row 1. Every pass then steps the
 * physics model and hands its likely ball state to the AI. In CV debug mode that ball state is
 * also drawn on the shared static image. The loop ends each pass by refreshing the debug window or
 * sleeping briefly.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Structure;
using CV;
using FoosballPhysics;
using AI_namespace;
using Drawing = System.Drawing;

namespace IntegratedCV_AI
{
    class Program 
    {
        /// <summary>
        /// Bgr takes blue, green, red in that order; this color marks the physics estimate's circle
        /// and label.
        /// </summary>
        private static Emgu.CV.Structure.Bgr PhysicsTrackingColor = new Bgr(250, 10, 100);
        private static Emgu.CV.Structure.Bgr CVTrackingColor = new Bgr(200, 100, 0);

        //Booleans (which may/may not be debugging)
        private static bool Debug =  true; //The master debug switch
        /// <summary>
        /// Static initializers run in textual order, so this copies Debug's value once at startup;
        /// changing Debug later does not change it.
        /// </summary>
        private static bool DebugCV =  Debug; //2nd level debug switch, default to be the same as master
        private static bool DebugAI = Debug;
        /// <summary>
        /// Physics debugging is off regardless of the master switch.
        /// </summary>
        private static bool DebugPhy = false;

        //Objects
        private static Image<Bgr, Byte> image; //The output image where we are deetcting and placing things
        private static List<PointF> balls; //The balls list, list of points

        static void Main(string[] args)
        {
            Console.ForegroundColor = ConsoleColor.White; 
            // Both banners are exactly 80 characters (29+22+29 and 35+9+36), matching the
            // 80-column window set below.
            if (DebugAI || DebugCV || DebugPhy)
            { 
                Console.Write(new string('*', 29) + "  FOOSE (Debug Mode)  " + new string('*', 29));
            }
            else
            {
                Console.WriteLine(new string('*', 35) + "  FOOSE  " + new string('*', 36));
            }
            // Row 1 is the status row; the startup message written here is later overwritten by
            // the FPS line.
            Console.SetCursorPosition(0, 1);

            Console.WriteLine("Starting up...");

            // clear the starting message
            Console.SetCursorPosition(0, 1);
            if (DebugAI || DebugCV || DebugPhy)
            {
                // Twelve rows leave room under the banner and status row for tracker and AI debug
                // lines.
                Console.SetWindowSize(80, 12); //Larger window size if we are debugging
            }
            else
            {
                Console.SetWindowSize(80, 2);
            }

            // Reference time for the overall average frame rate computed in the loop.
            long startTime = Environment.TickCount;

            // create our structured container of PointF's
            balls = new List<PointF>();



            // create the ball tracker
            KinectBallTracker bt = new KinectBallTracker(DebugCV);

            // create the ball physics tracker
            BallTracker pbt = new BallTracker(DebugPhy);

            // create the AI
            AI_namespace.AI AI = new AI_namespace.AI(DebugAI);

            // initialize the AI
            AI.initialize();

            // The window is created and shown once before the loop so later cvShowImage calls have
            // a window to update.
            if (DebugCV)
            {
                // Draw our basic image
                image = bt.getImage();
                CvInvoke.cvNamedWindow(bt.DebugWindowName);
                CvInvoke.cvShowImage(bt.DebugWindowName, image);
            }

            while (true)
            {
                // The image and detected balls are refreshed only when the tracker reports a new
                // frame; the rest of the loop still runs every pass.
                if (bt.HasNewResults())
                {
                    image = bt.getImage();

                    balls = bt.DetectedBalls();

                    foreach (PointF p in balls)
                    {
                        // Every detected point is fed in, so several candidates in one frame all
                        // reach the physics tracker.
                        pbt.AddNewPosition(p.X, p.Y);
                    }

                    Console.SetCursorPosition(0, 1);
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.Write("FPS: ");

                    // calculate the rolling FPS average
                    double fps = bt.AverageFps;
                    Console.ForegroundColor = getFpsColor(fps, DebugCV);
                    Console.Write("{0:00.0}", fps);
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.Write("/");
                    // Frames processed times 1000 over elapsed milliseconds; for example, 300
                    // frames in 10000 ms gives 30.0.
                    double overallFps = bt.NumAssignedToProcessFrames * 1000.0 / (Environment.TickCount - startTime);
                    Console.ForegroundColor = getFpsColor(overallFps, DebugCV);
                    Console.Write("{0:00.0}", overallFps);

                    // calculate the rolling delay average
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.Write(", Lag: ");
                    double delay = bt.AverageRunLength;
                    Console.ForegroundColor = getDelayColor(delay, DebugCV);
                    Console.Write("{0:000}", delay);
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.Write("/");
                    double runtime = bt.AvergeRunTime;
                    Console.ForegroundColor = getDelayColor(runtime, DebugCV);
                    Console.Write("{0:000}", runtime);
                    Console.ForegroundColor = ConsoleColor.White;
                    // The trailing spaces overwrite leftover characters when this line comes out
                    // shorter than the previous one.
                    Console.Write(" ms  (Rolling Average / Average)     ");

                    if (DebugCV)
                    {
                        Console.ForegroundColor = ConsoleColor.White;
                        // The tracker's debug lines start at its own StartingLine row, so they
                        // stay clear of the status row.
                        Console.SetCursorPosition(0, bt.StartingLine);
                        foreach (string s in bt.DebugOutput)
                        {
                            Console.WriteLine(s);
                        }
                    }
                }

                // Stepping every pass keeps the physics estimate advancing between camera frames.
                pbt.Step();

                // get the physicsball tracker and output its state
                BallState ball = pbt.LikelyBallPosition();

                if (DebugCV)
                {
                    if (ball != null)
                    {
                        // The label divides the raw coordinates by 100; for example, X = 1234
                        // prints as 12.3.
                        PointF pOld = new PointF((float)ball.X, (float)ball.Y);
                        PointF p = translateCoords(pOld);
                        image.Draw(new CircleF(p, 15), PhysicsTrackingColor, 1);
                        MCvFont font = new MCvFont(Emgu.CV.CvEnum.FONT.CV_FONT_HERSHEY_PLAIN, 1.0, 1.0);
                        string distString = string.Format("{0:00.0},{1:00.0}", pOld.X / 100.0, pOld.Y / 100.0);
                        // The label sits 10 pixels left of and 30 pixels below the circle's
                        // center.
                        image.Draw(distString, ref font, new Drawing.Point((int)(p.X-10), (int)(p.Y+30)), PhysicsTrackingColor);
                    }
                }

                // The AI is fed whether or not debugging is on; it gets nothing on a pass where no
                // likely ball exists.
                if (ball != null)
                {
                    AI.setPosition(ball);
                }

                // if the AI has output, we should show it in the console
                if (DebugAI)
                {
                    if (AI.HasNewDebugOutput)
                    {
                        // output any debugging console
                        Console.ForegroundColor = ConsoleColor.White;
                        Console.SetCursorPosition(0, AI.StartingLine);
                        foreach (string s in AI.DebugOutput)
                        {
                            Console.WriteLine(s);
                        }
                    }
                }

                if (DebugCV)
                {
                    CvInvoke.cvShowImage(bt.DebugWindowName, image);

                    // deal with window events
                    CvInvoke.cvWaitKey(8);
                }
                else
                {
                    // Without the debug window's wait, this short sleep paces the loop.
                    System.Threading.Thread.Sleep(5);
                }
            }
        }

        // Depending on the value of FPS, return a console color code
        private static ConsoleColor getFpsColor(double fps, bool inDebug)
        {
           // The tests use strict greater-than, so exactly 24 fps is Yellow. A value of 26 is
           // Green in debug mode but Yellow otherwise, since non-debug needs more than 28.
           if(inDebug)
            {
                if (fps > 24)
                    return ConsoleColor.Green;
                if (fps > 16)
                    return ConsoleColor.Yellow;
                if (fps > 8)
                    return ConsoleColor.Red;
                return ConsoleColor.DarkRed;
            }
           else
            {
                if (fps > 28)
                    return ConsoleColor.Green;
                if (fps > 16)
                    return ConsoleColor.Yellow;
                if (fps > 8)
                    return ConsoleColor.Red;
                return ConsoleColor.DarkRed;
            }
        }

        // Depending on the value of input delay, return a console color code
        private static ConsoleColor getDelayColor(double delay, bool inDebug)
        {
            // The tests use strict less-than. A delay of 75 ms is Yellow in debug mode but Red
            // otherwise, where Yellow ends at 70.
            if (inDebug)
            {
                if (delay < 70.0)
                    return ConsoleColor.Green;
                if (delay < 80.0)
                    return ConsoleColor.Yellow;
                if (delay < 100.0)
                    return ConsoleColor.Red;
                return ConsoleColor.DarkRed;
            }
            else
            {
                if (delay < 55.0)
                    return ConsoleColor.Green;
                if (delay < 70.0)
                    return ConsoleColor.Yellow;
                if (delay < 100.0)
                    return ConsoleColor.Red;
                return ConsoleColor.DarkRed;
            }
        }

        private static Drawing.PointF translateCoords(Drawing.PointF p)
        {
            // This linear map flips the axis: p.X = 0 gives RIGHT_FIELD, p.X = REAL_WIDTH gives
            // LEFT_FIELD, and half of REAL_WIDTH gives their midpoint.
            float x = KinectBallTracker.RIGHT_FIELD  - p.X / KinectBallTracker.REAL_WIDTH * (KinectBallTracker.RIGHT_FIELD - KinectBallTracker.LEFT_FIELD);
            // The same flipped mapping applies here: p.Y = 0 gives BOTTOM_FIELD and p.Y =
            // REAL_HEIGHT gives TOP_FIELD.
            float y = KinectBallTracker.BOTTOM_FIELD - p.Y / KinectBallTracker.REAL_HEIGHT * (KinectBallTracker.BOTTOM_FIELD - KinectBallTracker.TOP_FIELD);

            return new Drawing.PointF(x, y);
        }
    } // End class
}
