/*
 * Holds a 16-bit level behind LOCK_VALUE and changes it three ways: a direct set through
 * updateAnalog, press-and-hold stepping through Raise and Lower between Min and Max, and a timed
 * Ramp to a target. Each change goes through updateValueLocked, which increments _publishVersion.
 * publish then raises onAnalog outside the lock with the newest value, and only one thread raises
 * it at a time. StopTimerLocked increments _timerVersion, so any timer callback holding an older
 * version exits without touching the value. Static helpers convert between percent and the 0–65535
 * range.
 */
using System;
using System.Threading;
using System.Timers;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public delegate void SOLNOTECAnalogChanged(ushort value);
    public class SOLNOTECAnalog : IDisposable
    {
        public event SOLNOTECAnalogChanged onAnalog;

        public Action<string, Exception> onException;

        /// <summary>
        /// One percent is 658 units and 99 percent is 99 × 658 = 65142. Full scale is 0xFFFF
        /// because 100 × 658 = 65800 would overflow.
        /// </summary>
        public const ushort Crestron0Percent = 0;
        public const ushort Crestron1Percent = 658;
        public const ushort Crestron99Percent = 65142;
        public const ushort Crestron100Percent = 0xFFFF;

        /// <summary>
        /// Min and Max bound only Raise, Lower and the Increment/Decrement helpers; updateAnalog
        /// and Ramp ignore them.
        /// </summary>
        private ushort _Min;
        private ushort _Max;
        /// <summary>
        /// Milliseconds: startTimer is the delay before a held press starts repeating, and
        /// incrementTimer is the delay between repeats. Values below 1 are raised to 1.
        /// </summary>
        private ushort _incrementTimer;
        private ushort _startTimer;

        private ushort _uShortValue = 0;

        public ushort Min
        {
            get => _Min;
            set => _Min = value;
        }
        public ushort Max
        {
            get => _Max;
            set => _Max = value;
        }
        public ushort incrementTimer
        {
            get => _incrementTimer;
            set => _incrementTimer = value;
        }
        public ushort startTimer
        {
            get => _startTimer;
            set => _startTimer = value;
        }
        public ushort uShortValue
        {
            get
            {
                lock (LOCK_VALUE)
                {
                    return _uShortValue;
                }
            } 
            // The setter writes without incrementing _publishVersion, so onAnalog is not raised
            // for this change.
            set
            {
                lock(LOCK_VALUE)
                {
                    _uShortValue = value;
                }
            }
        }

        private readonly object LOCK_VALUE = new object();

        /// <summary>
        /// Each timer callback captures this value when created; a mismatch later means its timer
        /// was replaced or stopped.
        /// </summary>
        private int _timerVersion = 0;

        private System.Timers.Timer timer;

        /// <summary>
        /// _publishDone is the version last delivered to onAnalog. _publishActive is a 0/1 flag
        /// marking a thread currently delivering.
        /// </summary>
        private int _publishVersion = 0;
        private int _publishDone = 0;
        private int _publishActive;

        public SOLNOTECAnalog()
        {
            Min = 0;
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }

        public override string ToString()
        {
            return $"{base.ToString()} - {uShortValue}";
        }

        /// <summary>
        /// A press applies one step immediately and then repeats while held; a release stops any
        /// running timer, including a Ramp.
        /// </summary>
        public void Raise(bool press)
        {
            if (press)
            {
                start(true);
            }
            else
            {
                Stop();
            }
        }
        public void Lower(bool press)
        {
            if (press)
            {
                start(false);
            }
            else
            {
                Stop();
            }
        }
        /// <summary>
        /// The value is replaced without stopping a running hold or ramp timer.
        /// </summary>
        public void updateAnalog(ushort analog)
        {
            lock (LOCK_VALUE)
            {
                updateValueLocked(analog);
            }
            publish();
        }
        public void Stop()
        {
            lock (LOCK_VALUE)
            {
                StopTimerLocked();
            }
        }
        public void Dispose()
        {
            Stop();
        }
        /// <summary>
        /// Steps are spread so the whole ramp takes about 2 s. Example: 0 to 10 gives a 200 ms
        /// interval with 1 step per tick. For 0 to 100 the interval is 20 ms, below the 150 ms
        /// floor, so step = Math.Round(7.5) + 1 = 9 and the ramp takes 12 ticks of 150 ms each.
        /// </summary>
        public void Ramp(ushort target)
        {
            lock (LOCK_VALUE)
            {
                StopTimerLocked();

                ushort current = _uShortValue;

                // An unchanged target still increments the version, so the current value is raised
                // again.
                if (target == current)
                {
                    updateValueLocked(target);
                }
                else
                {
                    double interval = 2000.0 / Math.Abs(target - current);

                    int step = 1;
                    if (interval < 150.0)
                    {
                        step = (int)Math.Round(150.0 / interval) + 1;
                        interval = 150.0;
                    }    

                    bool inc = target > current;
                    int timerVersion = _timerVersion;

                    timer = new System.Timers.Timer(interval)
                    {
                        AutoReset = true
                    };
                    // The returns inside this handler skip the publish below, so a stale tick
                    // publishes nothing.
                    timer.Elapsed += (sender, e) =>
                    {
                        for (int i = 0; i < step; i++)
                        {
                            lock (LOCK_VALUE)
                            {
                                if (timerVersion != _timerVersion)
                                    return;
                                
                                ushort now = _uShortValue;
                                
                                if (now == target)
                                {
                                    // Stopping here increments _timerVersion inside the tick. The
                                    // break still lets publish deliver the final value.
                                    StopTimerLocked();
                                    break;
                                }
                                else
                                {
                                    ushort next = inc ? (ushort)(now + 1) : (ushort)(now - 1);
                                    updateValueLocked(next);
                                    
                                    if (next == target)
                                    {
                                        StopTimerLocked();
                                        break;
                                    }
                                }
                            }
                        }
                        publish();
                    };
                    timer.Start();
                    return;
                }
            }
            // Reached only when the target equals the current value; the timer path returns early
            // and publishes from its ticks.
            publish();
        }

        /// <summary>
        /// Example: 50 percent gives 50 × 658 = 32900. Inputs of 0 or less and of 100 or more are
        /// clamped to the end constants.
        /// </summary>
        public static ushort ToCrestron(int percentage)
        {
            if (percentage <= 0)
            {
                return Crestron0Percent;
            }
            else if (percentage >= 100)
            {
                return Crestron100Percent;
            }
            else
            {
                return (ushort)(percentage * Crestron1Percent);
            }
        }
        /// <summary>
        /// Rounds to the nearest percent: 32900 / 658 + 0.5 = 50.5, which truncates to 50. 65535 is
        /// handled separately to give exactly 100.
        /// </summary>
        public static ushort FromCrestron(ushort level)
        {
            if (level == ushort.MaxValue)
            {
                return 100;
            }
            else
            {
                return (ushort)(level / (float)Crestron1Percent + 0.5f);
            }
        }
        /// <summary>
        /// Linear mapping, truncated toward zero: Scale(50, 0, 100, 0, 1000) = 0.5 × 1000 + 0 =
        /// 500. An empty input range returns outLow instead of dividing by zero.
        /// </summary>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
        {
            if (inHigh == inLow)
            {
                return outLow;
            }
            return (short)((float)(value - inLow) / (inHigh - inLow) * (outHigh - outLow) + outLow);
        }
        /// <summary>
        /// Works only on the argument, not on the stored value: with Max 100, 99 becomes 100 and
        /// 100 stays 100.
        /// </summary>
        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage < Max)
            {
                percentage++;
            }
            return percentage;
        }
        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage > Min)
            {
                percentage--;
            }
            return percentage;
        }

        /// <summary>
        /// The first step is applied at once, and the timer is created only if that step did not
        /// reach the bound. The first repeat comes after startTimer, and runTimer handles the rest.
        /// </summary>
        private void start(bool inc)
        {
            lock (LOCK_VALUE)
            {
                StopTimerLocked();

                if (changeValueLocked(inc))
                {
                    int timerVersion = _timerVersion;

                    timer = new System.Timers.Timer(Math.Max((int)startTimer, 1))
                    {
                        AutoReset = false
                    };
                    timer.Elapsed += (sender, e) =>
                    {
                        lock (LOCK_VALUE)
                        {
                            if (timerVersion != _timerVersion)
                                return;
                            
                            runTimer(inc);
                        }
                        publish();
                    };
                    timer.Start();
                }
            }
            publish();
        }
        /// <summary>
        /// Returns whether another step in the same direction is still possible. Example: Max 100
        /// with value 99 and inc true stores 100 and returns false. A value already above Max drops
        /// straight to Max.
        /// </summary>
        private bool changeValueLocked(bool inc)
        {
            ushort ushortValue = _uShortValue;
            ushort newPercent;
            if (inc)
            {
                newPercent = ushortValue < Max ? (ushort)(ushortValue + 1) : Max;
            }
            else
            {
                newPercent = ushortValue > Min ? (ushort)(ushortValue - 1) : Min;
            }

            updateValueLocked(newPercent);

            return inc ? newPercent < Max : newPercent > Min;
        }
        /// <summary>
        /// Every change path except the uShortValue setter passes through here, so each one is
        /// picked up by publish.
        /// </summary>
        private void updateValueLocked(ushort value)
        {
            _uShortValue = value;
            _publishVersion++;
        }
        /// <summary>
        /// Called with LOCK_VALUE held from a timer callback. It replaces its own one-shot timer
        /// with a new one for the next step until the bound is reached.
        /// </summary>
        private void runTimer(bool inc)
        {
            StopTimerLocked();

            if (changeValueLocked(inc))
            {
                // Captured after StopTimerLocked has incremented the version, so only this new
                // timer matches.
                var version = _timerVersion;
                
                timer = new System.Timers.Timer(Math.Max((int)incrementTimer, 1))
                {
                    AutoReset = false
                };

                timer.Elapsed += (sender, e) =>
                {
                    lock (LOCK_VALUE)
                    {
                        if (version != _timerVersion)
                            return;
                        
                        runTimer(inc);
                    }
                    publish();
                };
                timer.Start();
            }
        }
        private void StopTimerLocked()
        {
            // Incremented even when no timer exists, so a callback that already fired but is
            // waiting on the lock sees a mismatch.
            _timerVersion++;

            if (timer == null)
                return;
            
            timer.Stop();
            timer.Dispose();
            timer = null;
        }
        /// <summary>
        /// A thread that fails the compare-exchange returns at once; the active thread delivers
        /// that change through its loop. Handlers run outside the lock, so one that calls
        /// updateAnalog does not deadlock. Only the newest value is delivered, and intermediate
        /// values can be skipped.
        /// </summary>
        private void publish()
        {
            while (true)
            {
                if (Interlocked.CompareExchange(ref _publishActive, 1, 0) != 0)
                    return;

                try
                {
                    while (true)
                    {
                        ushort snapshot;
                        lock (LOCK_VALUE)
                        {
                            if (_publishVersion == _publishDone)
                                break;

                            _publishDone = _publishVersion;
                            snapshot = _uShortValue;
                        }
                        try
                        {
                            onAnalog?.Invoke(snapshot);
                        }
                        catch (Exception e)
                        {
                            // A throwing handler is reported, and delivery continues with any
                            // newer value.
                            onException?.Invoke($"{nameof(SOLNOTECAnalog)} - {nameof(publish)}", e);
                        }
                    }
                }
                finally
                {
                    Volatile.Write(ref _publishActive, 0);
                }

                // Rechecked after clearing the flag: another thread may have changed the value and
                // failed the compare-exchange in that gap, so this thread loops to deliver it.
                lock (LOCK_VALUE)
                {
                    if (_publishVersion == _publishDone)
                        break;
                }
            }
        }
    }
}
