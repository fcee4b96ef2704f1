using System.Windows;
using System.Windows.Controls;

namespace GUI.UControls
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : UserControl
    {
        /// <summary>
        /// Placeholder control whose XAML contains only an empty Grid.
        /// </summary>
        public ucChart()
        {
            InitializeComponent();
        }
    }
}
