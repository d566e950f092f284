using System;
using System.Windows;
using System.Windows.Controls;

namespace EasyConnect.UI.Helper
{
    /// <summary>
    /// The help box of the main window: a few pages of text turned one by one. Its close button raises
    /// Closing; the owner hides it (MainWindow animates it back into the help button).
    /// </summary>
    public partial class FlipViewBox : UserControl
    {
        static readonly string[] PageKeys = { "str_help_page_1", "str_help_page_2", "str_help_page_3" };

        int _pageIndex;

        public event EventHandler Closing;

        public FlipViewBox()
        {
            InitializeComponent();
            Show_Page(0);
        }

        /// <summary>
        /// Shows or hides the pages and buttons, leaving the box itself.
        /// </summary>
        public void ShowContent(bool isShow)
        {
            GD_Content.Visibility = isShow ? Visibility.Visible : Visibility.Hidden;
        }

        void Show_Page(int index)
        {
            _pageIndex = index;
            TXT_Page.SetResourceReference(TextBlock.TextProperty, PageKeys[index]);
            TXT_PageNo.Text = string.Format("{0} / {1}", index + 1, PageKeys.Length);
            BTN_Previous.IsEnabled = index > 0;
            BTN_Next.IsEnabled = index < PageKeys.Length - 1;
        }

        void On_BTN_Previous_Click(object sender, RoutedEventArgs e)
        {
            Show_Page(_pageIndex - 1);
        }

        void On_BTN_Next_Click(object sender, RoutedEventArgs e)
        {
            Show_Page(_pageIndex + 1);
        }

        void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            if (Closing != null)
                Closing(this, EventArgs.Empty);
        }
    }
}
