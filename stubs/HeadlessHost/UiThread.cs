// Stand-in for the platform's UI thread: one thread that runs queued work in order, its
// dispatcher, and the synchronization context that brings awaits back to it.
using System.Collections.Concurrent;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = [];
    private readonly Thread _thread;
    /// <summary>
    /// Queued work plus the async void handlers still running, which report themselves through
    /// OperationStarted and OperationCompleted; zero means idle.
    /// </summary>
    private int _pending;

    public UiThread()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _thread.Start();
        DispatcherProvider.SetCurrent(this);
        PlatformServices.SetInternal(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => !IsDispatchRequired), new Action<Action>(a => Dispatch(a)));
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref _pending);
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    public IDispatcher? GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));

    public override void OperationStarted() => Interlocked.Increment(ref _pending);

    public override void OperationCompleted() => Interlocked.Decrement(ref _pending);

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>
    /// Runs the function on the UI thread and waits for it.
    /// </summary>
    public T Invoke<T>(Func<T> func)
    {
        if (!IsDispatchRequired) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return true; });

    /// <summary>
    /// Waits until nothing is queued or running, and done() holds, for the time given at most.
    /// </summary>
    public bool WaitIdle(TimeSpan timeout, Func<bool>? done = null)
    {
        var until = DateTime.UtcNow + timeout;
        var idleChecks = 0;
        while (DateTime.UtcNow < until)
        {
            idleChecks = Volatile.Read(ref _pending) == 0 && (done is null || Invoke(done)) ? idleChecks + 1 : 0;
            if (idleChecks == 3) return true;
            Thread.Sleep(20);
        }
        return false;
    }

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception ex) { Console.Error.WriteLine($"[ui] {ex}"); }
            finally { Interlocked.Decrement(ref _pending); }
        }
    }

    private sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        private Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => ui.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
