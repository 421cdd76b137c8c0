/*
 * Counts a time budget down by the UTC time elapsed between successive HasTimedout calls. Once the
 * budget reaches zero it latches, and later calls stop updating. RemainingUntilTimeout runs that
 * same check first, so it also advances the count.
 */
using System;

namespace Velsavo.Utils
{
    public class TimeoutGuard
    {
        private double RemainingSeconds;
        private DateTime LastReportStamp;
        private bool Timedout;

        public TimeoutGuard(TimeSpan timespan)
        {
            RemainingSeconds = timespan.TotalSeconds;
            LastReportStamp = DateTime.UtcNow;
            Timedout = false;
        }

        public bool HasTimedout()
        {
            if (!Timedout)
            {
                //Update time passed
                DateTime now = DateTime.UtcNow;
                TimeSpan delta = now.Subtract(LastReportStamp);
                // A 10 s guard checked at 4 s and 11 s leaves 6 and then -1, timing out on the
                // second call.
                RemainingSeconds -= delta.TotalSeconds;

                //Check timeout
                if (RemainingSeconds <= 0)
                {
                    Timedout = true;
                }

                //Update stamp
                LastReportStamp = now;
            }

            //Return timeout
            return Timedout;
        }

        public TimeSpan RemainingUntilTimeout()
        {
            //Did it timeout? Return immediately and avoid extra calculation
            if (HasTimedout())
            {
                return TimeSpan.Zero;
            }

            // After the update above, this yields about RemainingSeconds as a span.
            DateTime timeoutpoint = DateTime.Now.AddSeconds(RemainingSeconds);
            return timeoutpoint.Subtract(DateTime.Now);
        }
    }
}
