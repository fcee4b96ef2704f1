using System.Windows;

namespace GPDL
{
    /// <summary>
    /// The program's start: it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
