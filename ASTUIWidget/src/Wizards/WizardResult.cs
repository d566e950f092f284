namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// How a wizard ended: Finish accepted on the last page, or Cancel (button or title bar).
    /// </summary>
    public enum WizardResult
    {
        Finish,
        Cancel
    }
}
