using System.Windows;

namespace TaldaVo.ConnectLink.Gui.Dialogs
{
    /// <summary>
    /// The error-report dialog that the program's AppLauncher names (a using alias); nothing calls members
    /// on it: the program shows its error reports through ConnectLink.Windows.ProblemSolution.
    /// </summary>
    public class ErrorReportDialog : Window
    {
    }
}
