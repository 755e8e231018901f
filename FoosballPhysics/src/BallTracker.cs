using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FoosballPhysics
{
    /// <summary>
    /// Keeps up to ten competing tracks, feeds each sighting to the nearest plausible one and
    /// reports the most confident.
    /// </summary>
    public class BallTracker
    {
        private static int MAX_WATCHERS = 10;
        /// <summary>
        /// Ages confidence: every 200 ms each watcher drops the oldest of its five buckets, so
        /// confidence counts roughly the last second of sightings.
        /// </summary>
        private long last_flush = 0;  // ms
        private static long CONFIDENCE_FLUSH_PERIOD = 200; //ms
        private static int CONFIDENCE_MIN_THRESHHOLD = 3;
        public bool debug;
        private List<Watcher> watchers = new List<Watcher>();
        private Stopwatch global_time = new Stopwatch();
        private BallState lastState = null;
        private List<Watcher> deathRow = new List<Watcher>();

        public BallTracker(bool turnOnDebug)
        {
            global_time.Start();
            last_flush = 0;
            debug = turnOnDebug;
        }

        /**
        * Creates a Watcher in the next available spot on the watchers list.
	    * This next available spot could be:
        *   1. in the match with the right speed.
        *   2. at a location with no speed.
        *   3. to replace the furthest away watcher...
        */
        public void AddNewPosition(double X, double Y)
        {
            BallState current_positon = new BallState(X, Y, 0, 0, global_time.ElapsedMilliseconds);
            double minimum = double.MaxValue;
            Watcher minimum_watcher = null;
            foreach (Watcher watcher in watchers)
            {
                // Among watchers whose gate accepts the sighting, the closest wins; when none
                // accept, a new track starts.
                if (watcher.isPossible(current_positon))
                {
                    if (watcher.getDistance(current_positon) < minimum)
                    {
                        minimum = watcher.getDistance(current_positon);
                        minimum_watcher = watcher;
                    }
                }
            }

            if (minimum_watcher == null)
            {
                if (watchers.Count < MAX_WATCHERS)
                {
                    watchers.Add(new Watcher(current_positon));
                }
                else
                {
                    // Find a Furthest Away watcher and get rid of it.
                    Watcher furthest_away = null;
                    // Evicts the watcher with the oldest estimate time, not the greatest distance.
                    foreach (Watcher watcher in watchers)
                    {
                        if (furthest_away == null || watcher.getBallPosition().time < furthest_away.getBallPosition().time)
                            furthest_away = watcher;
                    }
                    watchers.Remove(furthest_away);
                    watchers.Add(new Watcher(current_positon));
                }
            }
            else
            {
                minimum_watcher.updateBall(current_positon);
            }
        }

        /**
        * Steps physically, remove any Watchers that
        * saw it as a death...
        */
        public void Step()
        {
            long ctime = global_time.ElapsedMilliseconds;
            // Removal is deferred to a second pass because removing from watchers while
            // enumerating it would throw.
            deathRow.Clear();
            foreach (Watcher watcher in watchers)
            {
                // A false return marks a watcher that has seen no sighting for more than a second.
                if (!watcher.step(ctime))
                    deathRow.Add(watcher);
            }
            foreach (Watcher watcher in deathRow)
            {
                watchers.Remove(watcher);
            }

            // We should flush out the confidence as time passes...
            if (ctime - last_flush > CONFIDENCE_FLUSH_PERIOD)
            {
                last_flush = ctime;
                foreach (Watcher watcher in watchers)
                {
                    watcher.flushConfidence();
                }
            }
        }

        /**
	    * Returns the one with the highest confidence...
	    */
        public BallState LikelyBallPosition()
        {
            // A watcher needs more than three sightings to qualify; ties go to the earlier watcher
            // in the list.
            int minimum = CONFIDENCE_MIN_THRESHHOLD;
            Watcher likely = null;

            foreach (Watcher watcher in watchers)
            {
                if (watcher.getConfidence() > minimum)
                {
                    minimum = watcher.getConfidence();
                    likely = watcher;
                }
            }

            BallState retval = null;
            if (likely == null)
            {
                // With no qualifying watcher the last reported estimate is repeated, which is null
                // until one has qualified.
                retval = lastState;
            }
            else
            {
                // Returns the live model state, so later steps change the object already handed
                // out.
                lastState = likely.getBallPosition();
                retval = likely.getBallPosition();
            }
            if (debug && !Console.IsOutputRedirected)
            {
                // Writes to a fixed console row and moves the cursor back to row 7; skipped when
                // the output is redirected or no console window is attached, where this throws.
                Console.SetCursorPosition(0, 15);
                if (retval == null)
                    Console.Write("Physics Ball Position: null                                                                                   ");
                else
                    Console.Write(string.Format("Physics Ball Position: ({0,-7:0000.0}, {1,-7:0000.0}) velocity ({2,-7:0000.0}, {3,-7:0000.0})   ", retval.X,
                                                                                                     retval.Y, retval.vX, retval.vY));
                Console.SetCursorPosition(0, 7);
            }
            return retval;
        }

        public override string ToString()
        {
            string retval = string.Format("Ball Tracker: {0} Watchers\n", watchers.Count);
            foreach (Watcher watcher in watchers)
            {
                retval += string.Format("  {0}\n", watcher.ToString());
            }
            return retval;
        }
    }

}
