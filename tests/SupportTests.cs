/*
 * Checks SOLNOTECAnalog's conversions between percent and the 0 to 65535 range, its held raise and
 * its ramp, and SOLNOTECPolling's backoff. The timed tests use Home.WaitFor, which polls every 20
 * ms and fails after ten seconds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class SupportTests
    {
        [Fact]
        public void AnalogConvertsAndScalesAtTheEdges()
        {
            // Out-of-range percents clamp: -5 gives 0 and 101 gives 65535.
            Assert.Equal(new ushort[] { 0, 0, 658, 65142, 65535, 65535 }, new[] { -5, 0, 1, 99, 100, 101 }.Select(SOLNOTECAnalog.ToCrestron));
            Assert.Equal(new ushort[] { 0, 1, 50, 99, 100, 100 }, new ushort[] { 0, 658, 32900, 65142, 65534, 65535 }.Select(SOLNOTECAnalog.FromCrestron));
            Assert.Equal(50, SOLNOTECAnalog.Scale(5, 0, 10, 0, 100));
            // An empty input range (3 to 3) is expected to give the lower output bound, -1.
            Assert.Equal(-1, SOLNOTECAnalog.Scale(7, 3, 3, -1, 9));
        }

        [Fact]
        public void AnalogRaiseHeldStopsAtMax()
        {
            using SOLNOTECAnalog analog = new SOLNOTECAnalog { Max = 5, startTimer = 1, incrementTimer = 1 };
            ushort last = 0;
            analog.onAnalog += value => last = value;

            analog.Raise(true);
            Home.WaitFor(() => last == 5);
            // The extra 100 ms checks that holding the raise does not step past Max once 5 is
            // reached.
            System.Threading.Thread.Sleep(100);
            Assert.Equal((5, 5), (analog.uShortValue, last));
        }

        [Fact]
        public void AnalogRampReachesItsTarget()
        {
            using SOLNOTECAnalog analog = new SOLNOTECAnalog();
            ushort last = 0;
            analog.onAnalog += value => last = value;

            analog.Ramp(100);
            Home.WaitFor(() => last == 100);
            Assert.Equal(100, analog.uShortValue);
        }

        [Fact]
        public void PollingWaitsTwiceAsLongAfterAFailure()
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<double> ticks = new List<double>();
            using SOLNOTECPolling polling = new SOLNOTECPolling { backoffMaximum = 60 };
            polling.onTimedout = () =>
            {
                lock (ticks) ticks.Add(watch.Elapsed.TotalSeconds);
                // Failed runs inside onTimedout, before tick re-arms the timer. With _seconds 1,
                // the wait becomes Max(1, Min(60, 2)) = 2, so the second call comes about 2 s
                // after the first.
                polling.Failed();
            };

            polling.Start(1);
            Home.WaitFor(() => { lock (ticks) return ticks.Count >= 2; });
            // The first tick is due after 1 s and the next 2 s later; both checks allow 0.1 s of
            // timer slack.
            Assert.True(ticks[0] >= 0.9 && ticks[1] - ticks[0] >= 1.9, string.Join(", ", ticks));
        }
    }
}
