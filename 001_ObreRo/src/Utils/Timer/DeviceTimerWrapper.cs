/*
 * Starts a repeating Device timer in its constructor and lets callers end it with Stop.
 */
using System;
using Xamarin.Forms;

namespace ObreRo.Utils.Timer
{
    public class DeviceTimerWrapper
    {
        private Func<bool> callback;
        private TimeSpan interval;
        private bool isRunning;

        public DeviceTimerWrapper(TimeSpan interval, Func<bool> callback)
        {
            this.interval = interval;
            this.callback = callback;
            isRunning = true;

            Device.StartTimer(interval, TimerCallback);
        }

        private bool TimerCallback()
        {
            // After Stop, the next tick returns false without running the callback, which ends the
            // timer. A callback that returns false also ends it.
            return isRunning && callback();
        }

        public void Stop()
        {
            isRunning = false;
        }
    }
}
