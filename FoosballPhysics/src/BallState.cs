/*
 * Mutable holder for one ball estimate or measurement, with position in field units and time in
 * milliseconds, plus the Euclidean distance between two positions and speed as the length of the
 * velocity vector.
 */
using System;

namespace FoosballPhysics
{
    public class BallState
    {
        public double X;
        public double Y;
        public double vX;
        public double vY;
        public long time;

        public BallState(double X, double Y, double vX, double vY, long time)
        {
            this.X = X;
            this.Y = Y;
            this.vX = vX;
            this.vY = vY;
            this.time = time;
        }

        public double Distance(BallState o)
        {
            return Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y));
        }

        public double VelocityMag()
        {
            return Math.Sqrt(vY * vY + vX * vX);
        }

        public override string ToString()
        {
            // Position prints with two decimals, velocity with three.
            return string.Format("(X: {0:0.00}, Y: {1:0.00}, vX: {2:0.000}, vY: {3:0.000}, T: {4})", X, Y, vX, vY, time);
        }
    }
}
