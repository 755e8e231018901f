using System;
using System.Collections.Generic;
using FoosballPhysics;

namespace AI_namespace
{
    /// <summary>
    /// Sets where the figures on each of the robot's rods should move to meet the ball. The robot
    /// defends the goal at X = 0.
    /// </summary>
    public class AI
    {
        private static double FIELD_WIDTH = 4700;
        private static double FIELD_HEIGHT = 2675;
        private static int NUM_RODS = 8;
        // The robot's rods among the table's eight, counted from its own goal.
        private static int[] ROD_INDEXES = { 0, 1, 3, 5 };
        private static string[] ROD_NAMES = { "Goalie", "Defence", "Midfield", "Attack" };

        public int StartingLine = 8;
        public bool HasNewDebugOutput { get; private set; }

        private bool debug;
        private double[] rodX = new double[ROD_INDEXES.Length];
        private double[] rodTargetY = new double[ROD_INDEXES.Length];
        private List<string> debugOutput = new List<string>();

        public AI(bool debug)
        {
            this.debug = debug;
        }

        public void initialize()
        {
            for (int i = 0; i < ROD_INDEXES.Length; i++)
                rodX[i] = (ROD_INDEXES[i] + 0.5) * FIELD_WIDTH / NUM_RODS;
        }

        /// <summary>
        /// A rod that the ball moves toward meets it where it crosses the rod, projected along its
        /// velocity and reflected off the side walls; any other rod follows the ball's Y.
        /// </summary>
        public void setPosition(BallState ball)
        {
            for (int i = 0; i < rodX.Length; i++)
            {
                rodTargetY[i] = ball.Y;
                if ((rodX[i] - ball.X) * ball.vX > 0)
                {
                    double y = (ball.Y + ball.vY * (rodX[i] - ball.X) / ball.vX) % (2 * FIELD_HEIGHT);
                    if (y < 0)
                        y += 2 * FIELD_HEIGHT;
                    rodTargetY[i] = y > FIELD_HEIGHT ? 2 * FIELD_HEIGHT - y : y;
                }
            }
            if (debug)
            {
                debugOutput = new List<string> { string.Format("AI: ball ({0,7:0.0}, {1,7:0.0}) velocity ({2,7:0.0}, {3,7:0.0})", ball.X, ball.Y, ball.vX, ball.vY).PadRight(79) };
                for (int i = 0; i < rodX.Length; i++)
                    debugOutput.Add(string.Format("  {0,-8} rod at X {1,6:0.0}: to Y {2,6:0.0}", ROD_NAMES[i], rodX[i], rodTargetY[i]).PadRight(79));
                HasNewDebugOutput = true;
            }
        }

        public List<string> DebugOutput
        {
            get
            {
                HasNewDebugOutput = false;
                return debugOutput;
            }
        }
    }
}
