/*
 * Follows one candidate ball track: it owns a BallModel, feeds it the measurements the tracker
 * assigns, and scores the track by how many measurements it received recently. Confidence is a
 * five-slot ring of per-period counts; updateBall adds to the current slot, and flushConfidence,
 * which the tracker calls once per flush period, retires the oldest slot.
 */
using System;

namespace FoosballPhysics
{
    class Watcher : IComparable<Watcher>
    {
        static long TIMEOUT = 1000;
        private BallModel ball;
        private BallState lastUpdate;
        private int confidence;
        private int[] confidence_log;
        private int num_confidence_intervals = 5;
        private int confidence_log_index = 0;

        public Watcher(BallState ball_to_watch)
        {
            lastUpdate = ball_to_watch;
            ball = new BallModel(lastUpdate);
            confidence_log = new int[num_confidence_intervals];
            for (int i = 0; i < num_confidence_intervals; ++i)
                confidence_log[i] = 0;
            confidence = 0;
        }

        public int getConfidence()
        {
            return confidence;
        }

        public void flushConfidence()
        {
            // Slots [2,3,0,1,4] at index 4 give confidence 10; a flush moves to slot 0, subtracts
            // 2 to reach 8, and clears that slot for new counts.
            confidence_log_index = (confidence_log_index + 1) % num_confidence_intervals;
            confidence -= confidence_log[confidence_log_index];
            confidence_log[confidence_log_index] = 0;
        }

        public bool isPossible(BallState check)
        {
            return ball.isPossible(check);
        }

        public double getDistance(BallState check)
        {
            return ball.getState().Distance(check);
        }

        public void updateBall(BallState update)
        {
            ball.updatePosition(update, lastUpdate);
            lastUpdate = update;
            confidence_log[confidence_log_index]++;
            confidence++;
        }

        /**
        * Steps the provided ball position
        * attempting to estimate where the ball is at, ay a given time.
        */
        public bool step(long currentTime)
        {
            // A track with no measurement for more than 1000 ms returns false, and the tracker
            // then removes it.
            if (currentTime - lastUpdate.time > TIMEOUT)
                return false;
            ball.step(currentTime);
            return true;
        }

        public BallState getBallPosition()
        {
            // Returns the model's own state object, so whoever holds it sees later steps.
            return ball.getState();
        }

        /**
        * Self Checker function
        */
        public bool Equals(Watcher o)
        {
            return (lastUpdate.time == o.lastUpdate.time && Math.Abs(lastUpdate.X - o.lastUpdate.X) < 0.001 &&
                    Math.Abs(lastUpdate.Y - o.lastUpdate.Y) < 0.001);
        }

        public int CompareTo(Watcher o)
        {
            // The result is negative when this watcher was updated more recently, so sorting puts
            // the newest first.
            return (int)(o.lastUpdate.time - lastUpdate.time);
        }

        public override string ToString()
        {
            return string.Format("Watcher (c={1}): {0}", this.ball.getState(), confidence);
        }
    }
}
