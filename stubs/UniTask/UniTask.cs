// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTask, UniTask<T> and UniTaskVoid wrap a Task, with async
// method builders so `async UniTask` methods compile and run. A continuation runs as soon as the awaited work
// completes on the main thread, or is posted back to it (EngineLoop.Context) when it completed elsewhere.
// Delay and WaitUntil are checked once a frame on the player loop (EngineLoop.OnFrame), in game time.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        /// <summary>
        /// Backed by a Task, so a UniTask here can be awaited any number of times, while a real
        /// UniTask can be awaited only once.
        /// </summary>
        internal readonly Task task;
        internal UniTask(Task task) { this.task = task; }
        public Awaiter GetAwaiter() => new Awaiter(task);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task task;
            internal Awaiter(Task task) { this.task = task; }
            public bool IsCompleted => task == null || task.IsCompleted;
            public void GetResult() => task?.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => Continue(task, continuation);
            public void UnsafeOnCompleted(Action continuation) => Continue(task, continuation);
        }

        public static UniTask Create(Func<UniTask> factory) => factory();

        /// <summary>Completes at the first frame the predicate holds (checked once a frame).</summary>
        public static UniTask WaitUntil(Func<bool> predicate)
        {
            var done = new TaskCompletionSource();
            FrameLoop.Add(() =>
            {
                try { if (!predicate()) return true; done.SetResult(); }
                catch (Exception ex) { done.SetException(ex); }
                return false;
            });
            return new UniTask(done.Task);
        }

        /// <summary>Completes when that much game time (Time.time, or Time.unscaledTime) has passed.</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false) => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale);
        /// <summary>
        /// Takes no PlayerLoopTiming or CancellationToken, so the wait cannot be cancelled, while
        /// UniTask's Delay accepts both.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false)
        {
            var done = new TaskCompletionSource();
            double seconds = delayTimeSpan.TotalSeconds;
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            FrameLoop.Add(() =>
            {
                float now = ignoreTimeScale ? Time.unscaledTime : Time.time;
                if (now - start + 1e-4 < seconds) return true;
                done.SetResult();
                return false;
            });
            return new UniTask(done.Task);
        }

        /// <summary>Runs work on the thread pool; the awaiting code continues on the main thread. Like a web request,
        /// the work is outside work that game time waits for, and its result arrives on the loop.</summary>
        public static UniTask<T> RunOnThreadPool<T>(Func<T> func)
        {
            // There are no configureAwait or CancellationToken parameters here, so the result is
            // always posted back to the main thread, while UniTask can leave the continuation on
            // the thread pool.
            var context = EngineLoop.Context;
            var result = new TaskCompletionSource<T>();
            EngineLoop.BeginOutside();
            Task.Run(() =>
            {
                try
                {
                    T value = func();
                    context.Post(_ => result.SetResult(value), null);
                }
                catch (Exception ex) { context.Post(_ => result.SetException(ex), null); }
                finally { EngineLoop.EndOutside(); }
            });
            return new UniTask<T>(result.Task);
        }

        public static async UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2) => (await task1, await task2);
        public static async UniTask<(T1, T2, T3, T4)> WhenAll<T1, T2, T3, T4>(UniTask<T1> task1, UniTask<T2> task2, UniTask<T3> task3, UniTask<T4> task4) =>
            (await task1, await task2, await task3, await task4);

        internal static void Continue(Task task, Action continuation)
        {
            if (task == null) { continuation(); return; }
            // Always brings the continuation back to the main thread, while UniTask runs it on
            // whichever thread completes the awaited work.
            task.ContinueWith(_ => OnMainThread(continuation), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        internal static void OnMainThread(Action action)
        {
            var context = EngineLoop.Context;
            if (context == null || Thread.CurrentThread == EngineLoop.MainThread) action();
            else context.Post(_ => action(), null);
        }

        /// <summary>What UniTask does with an exception nobody awaits: Unity logs it.</summary>
        internal static void Publish(Exception ex)
        {
            if (ex is OperationCanceledException) return;
            OnMainThread(() => { EngineLoop.Exceptions.Add(ex); Debug.LogException(ex); });
        }
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Task<T> task;
        internal UniTask(Task<T> task) { this.task = task; }
        public Awaiter GetAwaiter() => new Awaiter(task);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task<T> task;
            internal Awaiter(Task<T> task) { this.task = task; }
            public bool IsCompleted => task == null || task.IsCompleted;
            public T GetResult() => task == null ? default : task.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => UniTask.Continue(task, continuation);
            public void UnsafeOnCompleted(Action continuation) => UniTask.Continue(task, continuation);
        }
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>The method already runs; its exceptions are logged by the builder.</summary>
        public void Forget() { }
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => Observe(task.task);
        public static void Forget<T>(this UniTask<T> task) => Observe(task.task);
        static void Observe(Task task) =>
            task?.ContinueWith(t => UniTask.Publish(t.Exception.InnerException), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    /// <summary>Work checked once a frame on the player loop (EngineLoop.OnFrame) until it answers false.</summary>
    internal static class FrameLoop
    {
        static readonly List<Func<bool>> items = new List<Func<bool>>();
        static FrameLoop() { EngineLoop.OnFrame += Run; }
        internal static void Add(Func<bool> moveNext) => items.Add(moveNext);
        static void Run()
        {
            foreach (var item in items.ToArray())
            {
                bool keep;
                try { keep = item(); }
                catch (Exception ex) { keep = false; UniTask.Publish(ex); }
                if (!keep) items.Remove(item);
            }
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> inner;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { inner = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult(T result) => inner.SetResult(result);
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    /// <summary>An `async UniTaskVoid` method runs to its end on its own; an exception it throws is logged.</summary>
    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) { UniTask.Publish(exception); inner.SetResult(); }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
