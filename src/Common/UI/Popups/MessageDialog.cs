using System.Threading.Tasks;
using Windows.UI.Popups;

namespace Common.UI.Popups
{
    public static class MessageDialog
    {
        public static readonly IUICommand CmdOK = new UICommand("OK");

        /// <summary>
        /// Shows the text with the given commands, or OK alone, and gives the one chosen.
        /// </summary>
        public static async Task<IUICommand> ShowAsync(string text, string title, params IUICommand[] commands)
        {
            var dialog = new Windows.UI.Popups.MessageDialog(text, title);
            foreach (var command in commands.Length == 0 ? new[] { CmdOK } : commands)
                dialog.Commands.Add(command);
            return await dialog.ShowAsync();
        }
    }
}
