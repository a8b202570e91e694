// Stand-in for NotificationsExtensions' toast content: the one-text toast the app builds.
using Windows.UI.Notifications;

namespace NotificationsExtensions.ToastContent
{
    public interface IToastTextElement
    {
        string Text { get; set; }
    }

    public interface IToastText01
    {
        IToastTextElement TextBodyWrap { get; }
        ToastNotification CreateNotification();
    }

    public static class ToastContentFactory
    {
        private sealed class TextElement : IToastTextElement
        {
            public string Text { get; set; }
        }

        private sealed class ToastText01 : IToastText01
        {
            public IToastTextElement TextBodyWrap { get; } = new TextElement();

            public ToastNotification CreateNotification()
            {
                // The toast holds only the body text, whereas the library builds the ToastText01
                // XML template and creates the notification from that.
                return new ToastNotification(this.TextBodyWrap.Text);
            }
        }

        public static IToastText01 CreateToastText01()
        {
            return new ToastText01();
        }
    }
}
