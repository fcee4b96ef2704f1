using GPDL;
using System.Windows.Controls;

namespace GUI.UControls
{
    /// <summary>
    /// Interaction logic for ucTrendViewSignals.xaml
    /// </summary>
    public partial class ucTrendViewSignals : UserControl
    {
        /// <summary>
        /// Shows only the empty grid from its XAML; no logic.
        /// </summary>
        public ucTrendViewSignals()
        {
            InitializeComponent();
        }
    }
}
