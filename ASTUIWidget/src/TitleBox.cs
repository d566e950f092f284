using System.Windows;
using System.Windows.Controls;

namespace ASTUIWidget
{
    /// <summary>
    /// The heading line at the top of a wizard page; Title is the text it shows.
    /// </summary>
    public class TitleBox : TextBlock
    {
        public string Title
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }

        public TitleBox()
        {
            FontSize = 16;
            FontWeight = FontWeights.Bold;
            TextWrapping = TextWrapping.Wrap;
        }
    }
}
