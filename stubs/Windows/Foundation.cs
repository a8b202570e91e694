// Stand-in for the Windows host: Windows.Foundation (async operations, geometry, property sets)
// and System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncInfo
    {
        void Cancel();
    }

    /// <summary>
    /// An operation that can be awaited, turned into a Task or cancelled.
    /// </summary>
    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        TaskAwaiter<TResult> GetAwaiter();
        Task<TResult> AsTask();
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;
        private readonly CancellationTokenSource cancel;

        public AsyncOperation(Task<TResult> task, CancellationTokenSource cancel = null)
        {
            this.task = task;
            this.cancel = cancel;
        }

        /// <summary>
        /// The function runs at once on the calling thread, and its result or exception is stored
        /// in an operation that has already finished, whereas Windows operations usually complete
        /// later.
        /// </summary>
        public static AsyncOperation<TResult> Run(Func<TResult> function)
        {
            try
            {
                return new AsyncOperation<TResult>(Task.FromResult(function()));
            }
            catch (Exception ex)
            {
                return new AsyncOperation<TResult>(Task.FromException<TResult>(ex));
            }
        }

        public TaskAwaiter<TResult> GetAwaiter() { return this.task.GetAwaiter(); }
        public Task<TResult> AsTask() { return this.task; }
        public void Cancel() { this.cancel?.Cancel(); }
    }

    public struct Point
    {
        public Point(double x, double y) { this.X = x; this.Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { this.Width = width; this.Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { this.X = x; this.Y = y; this.Width = width; this.Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }

    /// <summary>
    /// Values kept in a file: a missing key reads as null and setting null removes the key.
    /// </summary>
    internal class PropertySet : Dictionary<string, object>, IPropertySet
    {
        private readonly string path;

        public PropertySet(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            // Each entry is rebuilt from a type name and an invariant-culture string through
            // Convert.ChangeType, whereas the Windows settings store keeps typed values itself.
            foreach (var item in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)))
                base[item.Key] = Convert.ChangeType(item.Value[1], Type.GetType(item.Value[0]), global::System.Globalization.CultureInfo.InvariantCulture);
        }

        public new object this[string key]
        {
            get { lock (this) return this.TryGetValue(key, out var value) ? value : null; }
            set
            {
                lock (this)
                {
                    if (value == null)
                        this.Remove(key);
                    else
                        base[key] = value;
                    this.Save();
                }
            }
        }

        private void Save()
        {
            var values = new Dictionary<string, string[]>();
            foreach (var item in this)
                values[item.Key] = new[] { item.Value.GetType().FullName, Convert.ToString(item.Value, global::System.Globalization.CultureInfo.InvariantCulture) };
            File.WriteAllText(this.path, JsonSerializer.Serialize(values));
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Foundation;

    public static class AsyncInfo
    {
        public static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> taskProvider)
        {
            var cancel = new CancellationTokenSource();
            return new AsyncOperation<TResult>(taskProvider(cancel.Token), cancel);
        }
    }
}
