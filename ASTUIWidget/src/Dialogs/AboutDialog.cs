/*
 * Builds an About box in code on top of BaseDialog: a 64-pixel icon beside the program name in
 * bold and the entry assembly's version, with only an OK button.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EvviVio.Controls;
using EvviVio.MVVM.ViewModels;

namespace ASTUIWidget.Dialogs
{
    /// <summary>
    /// Shows the program's icon, name and version, with OK.
    /// </summary>
    public class AboutDialog : BaseDialog
    {
        /// <summary>
        /// A relative iconPath names a resource of the program (pack://application:,,,/ ...).
        /// </summary>
        public AboutDialog(string title, string iconPath, string appName)
        {
            Title = title;
            ViewModelButtons.Build_Button_List(ButtonOptions.OK);

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            // RelativeOrAbsolute lets this one parameter take either a full pack URI or a relative
            // resource path; the image is scaled to 64 by 64.
            panel.Children.Add(new Image { Source = new BitmapImage(new Uri(iconPath, UriKind.RelativeOrAbsolute)), Width = 64, Height = 64 });
            StackPanel texts = new StackPanel { Margin = new Thickness(15, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(new TextBlock { Text = appName, FontSize = 16, FontWeight = FontWeights.Bold });
            texts.Children.Add(new TextBlock { Text = "Version " + Assembly.GetEntryAssembly().GetName().Version });
            panel.Children.Add(texts);
            Content = panel;
        }
    }
}
