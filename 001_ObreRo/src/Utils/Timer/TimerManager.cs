/*
 * Starts device timers through DeviceTimerWrapper and keeps them, so StopAllTimers can stop each
 * one and forget it.
 */
using System;
using System.Collections.Generic;

namespace ObreRo.Utils.Timer
{
    public class TimerManager
    {
        private readonly List<DeviceTimerWrapper> timers = new List<DeviceTimerWrapper>();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var timerWrapper = new DeviceTimerWrapper(interval, callback);
            // A timer that ends because its callback returned false stays listed until
            // StopAllTimers runs.
            timers.Add(timerWrapper);
        }

        public void StopAllTimers()
        {
            foreach (var timer in timers)
            {
                timer.Stop();
            }
            timers.Clear();
        }
    }
}
