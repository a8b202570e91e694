using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml.Controls;

namespace Common.UI.Xaml
{
    /// <summary>
    /// Application with one root frame in the window, activation raised as events, and RunAsync to
    /// get back to the UI thread.
    /// </summary>
    public abstract class Application : Windows.UI.Xaml.Application
    {
        private readonly SynchronizationContext uiContext;

        protected Application()
        {
            this.uiContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public event EventHandler<LaunchActivatedEventArgs> Launched;
        public event EventHandler<FileActivatedEventArgs> FileActivated;
        public event EventHandler<ProtocolActivatedEventArgs> ProtocolActivated;

        public Frame RootFrame { get; private set; }

        /// <summary>
        /// Runs the function on the UI thread and gives its result.
        /// </summary>
        public Task<T> RunAsync<T>(Func<T> function)
        {
            var completion = new TaskCompletionSource<T>();
            this.uiContext.Post(s =>
            {
                try
                {
                    completion.SetResult(function());
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            }, null);
            return completion.Task;
        }

        private void EnsureRootFrame()
        {
            if (this.RootFrame == null)
            {
                this.RootFrame = new Frame();
                Windows.UI.Xaml.Window.Current.Content = this.RootFrame;
            }
            Windows.UI.Xaml.Window.Current.Activate();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            this.EnsureRootFrame();
            if (this.Launched != null)
                this.Launched(this, args);
        }

        protected override void OnFileActivated(FileActivatedEventArgs args)
        {
            this.EnsureRootFrame();
            if (this.FileActivated != null)
                this.FileActivated(this, args);
        }

        protected override void OnActivated(IActivatedEventArgs args)
        {
            this.EnsureRootFrame();
            if (args.Kind == ActivationKind.Protocol && this.ProtocolActivated != null)
                this.ProtocolActivated(this, (ProtocolActivatedEventArgs)args);
        }
    }
}
