// Stand-in for the phone's main (UI) thread: one thread with a queue, serving as MAUI's dispatcher
// and as the SynchronizationContext that awaits on the main thread return to.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace Android.Host;

public sealed class Looper : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private int _pending;

    public static Looper Main { get; private set; }

    /// <summary>What crashed on the main thread; on a phone each of these would close the app.</summary>
    public ConcurrentQueue<Exception> Crashes { get; } = new();

    private Looper()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    /// <summary>Starts a new main thread and makes it MAUI's dispatcher.</summary>
    public static Looper Prepare()
    {
        Main?._queue.CompleteAdding();
        Main = new Looper();
        DispatcherProvider.SetCurrent(Main);
        return Main;
    }

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            try
            {
                work();
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
                Crashes.Enqueue(exception);
            }
            finally
            {
                Interlocked.Decrement(ref _pending);
            }
        }
    }

    /// <summary>Queues work; work for a main thread that has ended (an app closed before) is dropped.</summary>
    public void Post(Action work)
    {
        if (_queue.IsAddingCompleted)
            return;
        Interlocked.Increment(ref _pending);
        try
        {
            _queue.Add(work);
        }
        catch (InvalidOperationException)
        {
            Interlocked.Decrement(ref _pending);
        }
    }

    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the work on the main thread and waits for it.</summary>
    public T Invoke<T>(Func<T> work)
    {
        if (!IsDispatchRequired)
            return work();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try
            {
                done.SetResult(work());
            }
            catch (Exception exception)
            {
                done.SetException(exception);
            }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action work) => Invoke(() =>
    {
        work();
        return true;
    });

    /// <summary>True when nothing is queued or running.</summary>
    public bool IsIdle => Volatile.Read(ref _pending) == 0;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Post(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LooperTimer(this);

    public IDispatcher GetForCurrentThread() => this;

    private sealed class LooperTimer : IDispatcherTimer
    {
        private readonly Looper _looper;
        private Timer _timer;

        public LooperTimer(Looper looper)
        {
            _looper = looper;
        }

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => _looper.Post(() =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
