using Windows.Foundation;

namespace Common.UI
{
    public enum DialogResult
    {
        OK,
        Cancel,
    }

    /// <summary>
    /// A page or control shown until the user closes it, giving its result.
    /// </summary>
    public interface IDialog<T>
    {
        IAsyncOperation<T> ShowAsync();
    }
}
