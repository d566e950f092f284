using System.Windows;
using System.Windows.Controls;
using EvviVio.Controls;
using EvviVio.MVVM.ViewModels;

namespace ASTUIWidget.Dialogs
{
    /// <summary>
    /// The buttons a MessageDialog offers.
    /// </summary>
    public enum MessageDialogButton
    {
        OK,
        OKCancel
    }

    /// <summary>
    /// The button that closed a MessageDialog; closing it any other way gives Cancel.
    /// </summary>
    public enum MessageDialogResult
    {
        OK,
        Cancel
    }

    /// <summary>
    /// A modal message with OK, or OK and Cancel.
    /// </summary>
    public class MessageDialog : BaseDialog
    {
        private MessageDialog(string text, string title, MessageDialogButton button)
        {
            Title = title;
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
            ViewModelButtons.Build_Button_List(button == MessageDialogButton.OK ? ButtonOptions.OK : ButtonOptions.OKCancel);
        }

        /// <summary>
        /// A null title takes the owner's.
        /// </summary>
        public static MessageDialogResult Show(Window owner, MessageDialogButton button, string text, string title)
        {
            MessageDialog dlg = new MessageDialog(text, title ?? owner?.Title, button);
            dlg.Owner = owner;
            return dlg.ShowBaseDialog() == ButtonResult.OK ? MessageDialogResult.OK : MessageDialogResult.Cancel;
        }

        /// <summary>
        /// Asks with OK and Cancel.
        /// </summary>
        public static MessageDialogResult Show(Window owner, string text, string title)
        {
            return Show(owner, MessageDialogButton.OKCancel, text, title);
        }
    }
}
