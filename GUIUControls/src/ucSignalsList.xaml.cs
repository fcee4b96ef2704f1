namespace GUI.UControls {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для ucSignalsList.xaml
    /// </summary>
    public partial class ucSignalsList : UserControl {

        ///////////////////////////////////////////////////////////////////////


        /// <summary>
        ///  c-tor
        /// </summary>
        public ucSignalsList() {
            // Loads the XAML layout; listview and the column fields stay null until this runs.
            InitializeComponent();
        }

    }

}
