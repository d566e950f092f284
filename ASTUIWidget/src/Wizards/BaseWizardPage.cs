using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// One page of a wizard run by Wizard.Show. The On_* hooks run when the wizard's buttons are
    /// clicked; returning false (or anything but true from On_Finish) keeps the page shown.
    /// </summary>
    public class BaseWizardPage : UserControl
    {
        private bool _bCanGoToNextPage = false;
        private bool _bIsLastPage = false;

        /// <summary>
        /// The dialog showing this page while it is the current one; null otherwise.
        /// </summary>
        internal WizardDialog Host { get; set; }

        /// <summary>
        /// Whether Previous may go back from this page (the bool of Wizard.Show and Go_To_Next_Page).
        /// </summary>
        internal bool CanGoBack { get; set; }

        /// <summary>
        /// One dictionary shared by all pages of the running wizard. A page made while a wizard
        /// runs gets that wizard's dictionary, so it can read it in its constructor; the first
        /// page, made before Wizard.Show, gets a new one that the wizard then shares.
        /// </summary>
        public Dictionary<String, Object> WizardData { get; private set; }

        /// <summary>
        /// The wizard window's caption while this page is shown.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Enables Next, or Finish on the last page.
        /// </summary>
        public bool CanGoToNextPage
        {
            get
            {
                return _bCanGoToNextPage;
            }
            set
            {
                _bCanGoToNextPage = value;
                Host?.Update_Buttons();
            }
        }

        /// <summary>
        /// The last page shows Finish in place of Next.
        /// </summary>
        public bool IsLastPage
        {
            get
            {
                return _bIsLastPage;
            }
            set
            {
                _bIsLastPage = value;
                Host?.Update_Buttons();
            }
        }

        public BaseWizardPage()
        {
            WizardData = Wizard.CurrentData ?? new Dictionary<String, Object>();
        }

        /// <summary>
        /// true ends the wizard with Finish.
        /// </summary>
        public virtual bool? On_Finish()
        {
            return true;
        }

        /// <summary>
        /// Called on Next; the page moves on by calling Go_To_Next_Page.
        /// </summary>
        public virtual bool On_Next()
        {
            return true;
        }

        /// <summary>
        /// true ends the wizard with Cancel.
        /// </summary>
        public virtual bool On_Cancel()
        {
            return true;
        }

        /// <summary>
        /// true goes back to the page shown before this one.
        /// </summary>
        public virtual bool On_Previous()
        {
            return true;
        }

        /// <summary>
        /// Shows the page in this page's place; bCanGoBack tells whether Previous may come back
        /// from it to this page.
        /// </summary>
        public void Go_To_Next_Page(BaseWizardPage page, bool bCanGoBack)
        {
            Host?.Go_To_Next_Page(page, bCanGoBack);
        }
    }
}
