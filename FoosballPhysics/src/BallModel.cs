/*
 * Keeps one estimated ball state and moves it three ways: step dead-reckons with friction and
 * bounces inside a 4700 by 2675 field, isPossible accepts a measurement only near the estimate,
 * and updatePosition adopts a measurement while deriving velocity from the displacement since a
 * stored baseline. Times are milliseconds.
 */
using System;

namespace FoosballPhysics
{
    public class BallModel
    {
        private BallState ball;

        static double FIELD_WIDTH = 4700;
        static double FIELD_HEIGHT = 2675;
        static double MAX_VX = 1200;
        static double MAX_VY = 1200;
        static double MAX_NEXT_POSITION_X = 1200;
        static double MAX_NEXT_POSITION_Y = 900;
        static double MIN_VELOCITY_FOR_PROJECTION = 500;
        static long minimumVelocityUpdateTime = 100;
        static long maximumVelocityUpdateTime = 1000;
        /// <summary>
        /// Each track keeps its own velocity baseline, so a new track leaves the others' alone.
        /// </summary>
        BallState lastVelocityUpdateBall = null;
        public BallModel(BallState ball)
        {
            this.ball = new BallState(ball.X, ball.Y, ball.vX, ball.vY, ball.time);
            lastVelocityUpdateBall = new BallState(ball.X, ball.Y, ball.vX, ball.vY, ball.time);
        }

        /// <summary>
        /// Unlike the other constructor, this one sets no baseline, so updatePosition throws.
        /// </summary>
        public BallModel(double X, double Y, long T)
        {
            ball = new BallState(X, Y, 0, 0, T);
        }

        public BallState getState()
        {
            return ball;
        }

        /**
        * Steps Physically.
        */
        private static double FRICTION = 0.97;
        public void step(long cur_time)
        {
            // For example, 40 ms since the last step gives 0.04 s; calls under 10 ms apart return
            // with time unchanged, so the gap keeps growing until a step is accepted.
            double delta_time = (cur_time - ball.time) / 1000.0;
            if (delta_time < 0.01)
                return;

            // Below 500 units/s only friction acts, so a slow ball holds its position.
            if (ball.VelocityMag() > MIN_VELOCITY_FOR_PROJECTION)
            {
                ball.X += ball.vX * delta_time;
                ball.Y += ball.vY * delta_time;
            }
            ball.time = cur_time;
            // Friction applies once per accepted call, not per second: ten steps leave 0.97^10,
            // about 74%, of the velocity.
            ball.vX *= FRICTION;
            ball.vY *= FRICTION;
            // Each crossed wall mirrors the position and negates that velocity axis, e.g. X 4800
            // becomes 9400 - 4800 = 4600; the loop repeats in case a mirror lands past the
            // opposite wall.
            while ((ball.X < 0) || (ball.X > FIELD_WIDTH) || (ball.Y < 0) || (ball.Y > FIELD_HEIGHT))
            {
                if (ball.X < 0)
                {
                    ball.X *= -1;
                    ball.vX *= -1;
                }
                if (ball.X > FIELD_WIDTH)
                {
                    ball.X = 2 * FIELD_WIDTH - ball.X;
                    ball.vX *= -1;
                }
                if (ball.Y < 0)
                {
                    ball.Y *= -1;
                    ball.vY *= -1;
                }
                if (ball.Y > FIELD_HEIGHT)
                {
                    ball.Y = 2 * FIELD_HEIGHT - ball.Y;
                    ball.vY *= -1;
                }
            }
        }

        /**
        * Attempts to check the "reasonablness" of a newball.
        *
        * Maximum X for velocity is 1200
        * Maximum Y is 1200
        * Max change is 1200 X, 900 Y
        */
        public bool isPossible(BallState newball)
        {
            // The bounds are strict, so a jump of exactly 1200 in X or 900 in Y is rejected.
            return (Math.Abs(newball.X - ball.X) < MAX_NEXT_POSITION_X && Math.Abs(newball.Y - ball.Y) < MAX_NEXT_POSITION_Y);
        }

        /**
        * Attempts to calculate this ball's new velocity based on
        */
        public void updatePosition(BallState newBall, BallState prevBall)
        {
            // More than 1000 ms after the baseline, the ball counts as stopped and the baseline
            // restarts from the current estimate; at 100 ms or less, velocity is left as it was.
            if (newBall.time - lastVelocityUpdateBall.time > maximumVelocityUpdateTime)
            {
                // Haven't Updated lately, stationary.
                ball.vX = 0;
                ball.vY = 0;
                lastVelocityUpdateBall = new BallState(ball.X, ball.Y, ball.vX, ball.vY, ball.time);
            }
            else if (newBall.time - lastVelocityUpdateBall.time > minimumVelocityUpdateTime)
            {
                // We should update their velocity...
                double dT = (newBall.time - lastVelocityUpdateBall.time) / 1000.0;
                // A baseline X of 1000 at 0 ms and a new X of 1060 at 200 ms give vX = 60 / 0.2 =
                // 300.
                ball.vX = (newBall.X - lastVelocityUpdateBall.X) / dT;
                ball.vY = (newBall.Y - lastVelocityUpdateBall.Y) / dT;

                // Set Last Velocity Update Ball...
                lastVelocityUpdateBall = new BallState(ball.X, ball.Y, ball.vX, ball.vY, ball.time);
            }

            // Each axis is clamped to ±1200, whether the velocity was just derived or carried
            // over.
            if (ball.vX < -MAX_VX) ball.vX = -MAX_VX;
            if (ball.vY < -MAX_VY) ball.vY = -MAX_VY;
            if (ball.vX > MAX_VX) ball.vX = MAX_VX;
            if (ball.vY > MAX_VY) ball.vY = MAX_VY;

            // The baseline set above keeps the estimate from before these assignments.
            ball.X = newBall.X;
            ball.Y = newBall.Y;
            ball.time = newBall.time;
        }
    }
}
