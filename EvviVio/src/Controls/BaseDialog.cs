/*
 * Base window for modal dialogs whose buttons come from a DialogButtonsViewModel, which is created
 * with OK and Cancel and set as the DataContext. A button's command sets the view model's Result
 * and calls On_Button_Click, which routes to the virtual handler for OK, Yes, No or Cancel. When
 * that handler returns true, the window closes through On_Close_Action. A close not started by
 * On_Close_Action sets Result to Cancel, and ShowBaseDialog returns Result once the modal loop
 * ends.
 */
using ASTComAPI;
using EvviVio.MVVM.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace EvviVio.Controls
{
    public class BaseDialog : Window
    {
        /// <summary>
        /// Set by On_Close_Action before Close, so On_Dialog_Closing keeps the result that a button
        /// or Execute_Close stored; nothing clears it afterwards.
        /// </summary>
        private bool _bCloseByButtonClick = false;

        /// <summary>
        /// The default foot banner colour is an opaque dark grey, shared by every dialog that sets
        /// no brush of its own.
        /// </summary>
        public static readonly DependencyProperty FootBannerBrushProperty = DependencyProperty.Register(
                                                              "FootBannerBrush", typeof(SolidColorBrush), 
                                                              typeof(BaseDialog), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,54,54,54))));

        public SolidColorBrush FootBannerBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(FootBannerBrushProperty);
            }
            set
            {
                SetValue(FootBannerBrushProperty, value);
            }
        }

        public DialogButtonsViewModel ViewModelButtons
        {
            get;
            set;
        }

        static BaseDialog()
        {
            // Makes WPF look up the default style keyed by the BaseDialog type, so the dialog's
            // template comes from that theme style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDialog),
                 new FrameworkPropertyMetadata(typeof(BaseDialog)));
        }

        public BaseDialog()
        {
            ViewModelButtons = new DialogButtonsViewModel(ButtonOptions.OKCancel);
            // ButtonAction lets the virtual click handlers keep the dialog open, and CloseAction
            // performs the close once they agree.
            ViewModelButtons.CloseAction = On_Close_Action;
            ViewModelButtons.ButtonAction = On_Button_Click;
            DataContext = ViewModelButtons;
            ShowInTaskbar = false;
            this.Closing += On_Dialog_Closing;
        }

        public static void SetFootBannerBrush(DependencyObject dp, SolidColorBrush value)
        {
            dp.SetValue(FootBannerBrushProperty, value);
        }
        public static SolidColorBrush GetFootBannerBrush(DependencyObject dp)
        {
            return (SolidColorBrush)dp.GetValue(FootBannerBrushProperty);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from OnSourceInitialized on, so it is taken here for
            // WindowHelper.
            WindowHelper.Remove_Icon(new WindowInteropHelper(this).Handle);
        }

        private void On_Dialog_Closing(object sender, CancelEventArgs e)
        {
            if (!_bCloseByButtonClick)
            {
                ViewModelButtons.Result = ButtonResult.Cancel;
            }
        }

        /// <summary>
        /// An override returns false to keep the dialog open; Result is already OK by the time it
        /// runs.
        /// </summary>
        public virtual bool On_Button_OK_Click()
        {
            return true;
        }

        public virtual bool On_Button_Yes_Click()
        {
            return true;
        }

        public virtual bool On_Button_No_Click()
        {
            return true;
        }

        public virtual bool On_Button_Cancel_Click()
        {
            return true;
        }

        private bool On_Button_Click(ButtonResult result)
        {
            switch (result)
            {
                case ButtonResult.OK:
                    return On_Button_OK_Click();
                case ButtonResult.Yes:
                    return On_Button_Yes_Click();
                case ButtonResult.No:
                    return On_Button_No_Click();
                case ButtonResult.Cancel:
                    return On_Button_Cancel_Click();
                // Next, Previous and Finish land here and close the dialog. Example: clicking Next
                // sets Result to Next, this returns true, and ShowBaseDialog returns Next.
                default:
                    return true;
            }
        }

        private void On_Close_Action()
        {
            _bCloseByButtonClick = true;
            Close();
        }

        public ButtonResult ShowBaseDialog()
        {
            ShowDialog();
            return ViewModelButtons.Result;
        }

        /// <summary>
        /// Closes from code with the given result, without calling the virtual click handlers.
        /// </summary>
        public void Execute_Close(ButtonResult result)
        {
            ViewModelButtons.Result = result;
            On_Close_Action();
        }
    }
}
