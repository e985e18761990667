// Stand-in for Android.OS: the bundle, the build facts of this (made-up) device, and the main
// looper, the UI thread's message queue behind RunOnUiThread and Device.BeginInvokeOnMainThread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        Tiramisu = 33,
    }

    public class Build : Java.Lang.Object
    {
        public static string Manufacturer => "Generic";
        public static string Model => "Android Device";

        public class VERSION : Java.Lang.Object
        {
            public static string Release => "13";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int pending;
        long lastRunTicks = DateTime.UtcNow.Ticks;

        Looper(Thread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        // Error raised by a message (Android would stop the app); the device reports it.
        public static event Action<Exception> UncaughtException;

        // Makes the calling thread the UI thread, with a SynchronizationContext so awaits return to it.
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new LooperContext(MainLooper));
        }

        // Runs the messages of the main looper on the calling (UI) thread until Quit.
        public static void Loop()
        {
            var looper = MainLooper;
            foreach (var action in looper.queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    UncaughtException?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref looper.lastRunTicks, DateTime.UtcNow.Ticks);
                    Interlocked.Decrement(ref looper.pending);
                }
            }
        }

        public void Quit()
        {
            queue.CompleteAdding();
        }

        // False once the looper has quit (the message is dropped, as Android's Handler.post does).
        public bool Post(Action action)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending);
                return false;
            }
        }

        // Waits until no message has run or waited for `quiet`, or until `max` has passed.
        public bool WaitIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (DateTime.UtcNow < end)
            {
                if (Volatile.Read(ref pending) == 0
                    && DateTime.UtcNow.Ticks - Interlocked.Read(ref lastRunTicks) >= quiet.Ticks)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    looper.Post(() => { try { d(state); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
