using System.Collections.Generic;
using System.ComponentModel;
using EvviVio.Controls;
using EvviVio.MVVM.ViewModels;

namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// The dialog Wizard.Show runs: hosts the current page and turns the buttons into its On_* calls.
    /// </summary>
    internal class WizardDialog : BaseDialog
    {
        private BaseWizardPage _page;
        private readonly Stack<BaseWizardPage> _history = new Stack<BaseWizardPage>();
        /// <summary>
        /// Set when a button has accepted the close, so the closing handler does not ask the page again.
        /// </summary>
        private bool _bCloseByButton = false;

        public WizardDialog(BaseWizardPage firstPage, bool bCanGoBack)
        {
            ViewModelButtons.Build_Button_List(ButtonOptions.Previous | ButtonOptions.Next | ButtonOptions.Finish | ButtonOptions.Cancel);
            ViewModelButtons.ButtonAction = On_Wizard_Button_Click;
            this.Closing += On_Wizard_Closing;
            Show_Page(firstPage, bCanGoBack);
        }

        /// <summary>
        /// Next and Finish are enabled by CanGoToNextPage, one of them shown as IsLastPage says;
        /// Previous is enabled where the page may go back.
        /// </summary>
        internal void Update_Buttons()
        {
            ViewModelButtons.ButtonInvisibleOptions = _page.IsLastPage ? ButtonOptions.Next : ButtonOptions.Finish;
            ButtonOptions disable = 0;
            if (!_page.CanGoBack)
            {
                disable |= ButtonOptions.Previous;
            }
            if (!_page.CanGoToNextPage)
            {
                disable |= ButtonOptions.Next | ButtonOptions.Finish;
            }
            ViewModelButtons.ButtonDisableOptions = disable;
        }

        internal void Go_To_Next_Page(BaseWizardPage page, bool bCanGoBack)
        {
            _history.Push(_page);
            Show_Page(page, bCanGoBack);
        }

        private void Show_Page(BaseWizardPage page, bool bCanGoBack)
        {
            if (_page != null)
            {
                _page.Host = null;
            }
            _page = page;
            _page.CanGoBack = bCanGoBack;
            _page.Host = this;
            if (_page.Title != null)
            {
                Title = _page.Title;
            }
            Content = _page;
            Update_Buttons();
        }

        /// <summary>
        /// Returning true lets the dialog close with the clicked button as its result.
        /// </summary>
        private bool On_Wizard_Button_Click(ButtonResult result)
        {
            switch (result)
            {
                case ButtonResult.Previous:
                    if (_history.Count > 0 && _page.On_Previous())
                    {
                        BaseWizardPage previous = _history.Pop();
                        Show_Page(previous, previous.CanGoBack);
                    }
                    return false;
                case ButtonResult.Next:
                    _page.On_Next();
                    return false;
                case ButtonResult.Finish:
                    _bCloseByButton = _page.On_Finish() == true;
                    return _bCloseByButton;
                case ButtonResult.Cancel:
                    _bCloseByButton = _page.On_Cancel();
                    return _bCloseByButton;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Closing by the title bar is a Cancel too (BaseDialog reports it so), so the page gets
        /// its On_Cancel.
        /// </summary>
        private void On_Wizard_Closing(object sender, CancelEventArgs e)
        {
            if (!_bCloseByButton)
            {
                e.Cancel = !_page.On_Cancel();
            }
        }
    }
}
