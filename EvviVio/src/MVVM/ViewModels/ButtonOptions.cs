using System;

namespace EvviVio.MVVM.ViewModels
{
    /// <summary>
    /// The buttons a dialog shows; combine them as flags.
    /// </summary>
    [Flags]
    public enum ButtonOptions
    {
        OK = 1,
        Yes = 2,
        No = 4,
        Previous = 8,
        Next = 16,
        Finish = 32,
        Cancel = 64,
        OKCancel = OK | Cancel
    }

    /// <summary>
    /// The button that closed a dialog.
    /// </summary>
    public enum ButtonResult
    {
        OK,
        Yes,
        No,
        Previous,
        Next,
        Finish,
        Cancel
    }
}
