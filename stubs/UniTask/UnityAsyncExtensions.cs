// Stand-in for UniTask's Unity awaiters (Cysharp.Threading.Tasks.UnityAsyncExtensions): `await` on a web request
// (its UnityWebRequest; a failed request throws UnityWebRequestException, as UniTask does), on an asset bundle
// request (its asset) and on any AsyncOperation; the continuation runs when the operation completes in a frame.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Unlike UniTask's exception, this stub has no ResponseHeaders property, and its message is
    /// the error alone whenever the buffered response text is empty.
    /// </summary>
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequest UnityWebRequest { get; }
        public UnityWebRequest.Result Result { get; }
        public string Error { get; }
        public string Text { get; }
        public long ResponseCode { get; }
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
            : base(unityWebRequest.error + (unityWebRequest.downloadHandler is DownloadHandlerBuffer b && !string.IsNullOrEmpty(b.text) ? Environment.NewLine + b.text : ""))
        {
            UnityWebRequest = unityWebRequest;
            Result = unityWebRequest.result;
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
            Text = unityWebRequest.downloadHandler is DownloadHandlerBuffer buffer ? buffer.text : null;
        }
    }

    public static class UnityAsyncExtensions
    {
        public static UnityWebRequestAsyncOperationAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) => new UnityWebRequestAsyncOperationAwaiter(asyncOperation);
        public static AssetBundleRequestAwaiter GetAwaiter(this AssetBundleRequest asyncOperation) => new AssetBundleRequestAwaiter(asyncOperation);
        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation asyncOperation) => new AsyncOperationAwaiter(asyncOperation);

        /// <summary>
        /// UniTask's ToUniTask overloads also take optional progress, player-loop timing and
        /// cancellation arguments; these stub overloads take none, so their result cannot be
        /// cancelled.
        /// </summary>
        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation) => Wrap(asyncOperation, () => new UnityWebRequestAsyncOperationAwaiter(asyncOperation).GetResult());
        public static UniTask<UnityEngine.Object> ToUniTask(this AssetBundleRequest asyncOperation) => Wrap(asyncOperation, () => asyncOperation.asset);
        public static UniTask ToUniTask(this AsyncOperation asyncOperation) => new UniTask(Wrap(asyncOperation, () => true).task);

        static UniTask<T> Wrap<T>(AsyncOperation operation, Func<T> result)
        {
            var done = new TaskCompletionSource<T>();
            operation.completed += _ =>
            {
                try { done.SetResult(result()); }
                catch (Exception ex) { done.SetException(ex); }
            };
            return new UniTask<T>(done.Task);
        }

        public readonly struct UnityWebRequestAsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            readonly UnityWebRequestAsyncOperation operation;
            public UnityWebRequestAsyncOperationAwaiter(UnityWebRequestAsyncOperation operation) { this.operation = operation; }
            public bool IsCompleted => operation.isDone;
            public UnityWebRequest GetResult()
            {
                var request = operation.webRequest;
                if (request.result != UnityWebRequest.Result.Success && request.result != UnityWebRequest.Result.InProgress) throw new UnityWebRequestException(request);
                return request;
            }
            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();
            public void UnsafeOnCompleted(Action continuation) => operation.completed += _ => continuation();
        }

        public readonly struct AssetBundleRequestAwaiter : ICriticalNotifyCompletion
        {
            readonly AssetBundleRequest operation;
            public AssetBundleRequestAwaiter(AssetBundleRequest operation) { this.operation = operation; }
            public bool IsCompleted => operation.isDone;
            public UnityEngine.Object GetResult() => operation.asset;
            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();
            public void UnsafeOnCompleted(Action continuation) => operation.completed += _ => continuation();
        }

        public readonly struct AsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            readonly AsyncOperation operation;
            public AsyncOperationAwaiter(AsyncOperation operation) { this.operation = operation; }
            public bool IsCompleted => operation.isDone;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();
            public void UnsafeOnCompleted(Action continuation) => operation.completed += _ => continuation();
        }
    }
}
