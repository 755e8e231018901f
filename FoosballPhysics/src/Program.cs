/*
 * Replays a camera script in real time: each line of script.txt is one tick, where a line starting
 * with "ball" feeds an X Y measurement to the tracker, then every line steps the tracker, queries
 * the likely position and logs the measurement, the estimate and all watchers to output.txt.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Threading;

namespace FoosballPhysics
{
    class Program
    {
        public static StreamWriter fout;

        static void Main(string[] args)
        {
            BallTracker tracker = new BallTracker(true);

            fout = new StreamWriter("output.txt");
            fout.WriteLine("-----------------------------------------------------------------");
            fout.WriteLine("This is a test of the Ball Tracker. Scripted Test Mode.");
            fout.WriteLine("Will read a script from a file and test from it.");
            fout.WriteLine("-----------------------------------------------------------------");
            try
            {
                foreach (string line in File.ReadLines("script.txt"))
                {
                    bool found_ball = false;
                    double ball_x = 0;
                    double ball_y = 0;
                    string[] parts = line.Split(' ');
                    if (parts[0].Equals("ball"))
                    {
                        found_ball = true;
                        // The invariant culture makes a decimal point parse the same under any
                        // locale; a ball line with fewer than three space-separated fields throws
                        // here.
                        ball_x = double.Parse(parts[1], CultureInfo.InvariantCulture);
                        ball_y = double.Parse(parts[2], CultureInfo.InvariantCulture);
                    }
                    if (found_ball)
                        tracker.AddNewPosition(ball_x, ball_y);
                    tracker.Step();
                    BallState retval = tracker.LikelyBallPosition();
                    fout.WriteLine();
                    fout.WriteLine("CameraUpdate {0} : {1} {2}", found_ball, found_ball ? ball_x : 0, found_ball ? ball_y : 0);
                    if (retval != null)
                        fout.WriteLine("Ball Position {0}", retval);
                    else
                        fout.WriteLine("null Ball.");
                    fout.WriteLine("{0}", tracker);
                    fout.WriteLine("------------------------------------");
                    // The 50 ms pause is what advances the tracker's stopwatch between lines, so
                    // its 1000 ms watcher timeout spans roughly 20 script lines.
                    Thread.Sleep(50);
                }
            }
            finally
            {
                // Closing in finally flushes the log even when a parse error ends the run.
                fout.Close();
            }
        }
    }
}
