using System;
using System.Collections.Generic;
using System.Windows;
using EvviVio.MVVM.ViewModels;

namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// Runs wizard pages in a modal dialog with Previous, Next, Finish and Cancel.
    /// </summary>
    public static class Wizard
    {
        /// <summary>
        /// The WizardData of the running wizard, handed to every page made while it runs.
        /// </summary>
        internal static Dictionary<String, Object> CurrentData { get; private set; }

        /// <summary>
        /// Shows firstPage and blocks until the wizard ends; bCanGoBack tells whether Previous is
        /// enabled on it.
        /// </summary>
        public static WizardResult Show(Window owner, BaseWizardPage firstPage, bool bCanGoBack)
        {
            Dictionary<String, Object> outerData = CurrentData;
            CurrentData = firstPage.WizardData;
            try
            {
                WizardDialog dlg = new WizardDialog(firstPage, bCanGoBack);
                dlg.Owner = owner;
                return dlg.ShowBaseDialog() == ButtonResult.Finish ? WizardResult.Finish : WizardResult.Cancel;
            }
            finally
            {
                CurrentData = outerData;
            }
        }
    }
}
