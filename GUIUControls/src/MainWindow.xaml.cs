/*
 * Main window wiring: it binds the shared project to the view and the property grid, drives the
 * run indicator from the project's IsRun, installs the trends model so that signals sent to the
 * trends reach the trends view, and relays its Loaded event to DataBridge.AppIsLoaded.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using GUI.Models;
using GUI.UControls;
using PDA;

namespace GPDL
{
    /// <summary>
    /// The main window: its data context is the project, its menu reaches the project's commands.
    /// </summary>
    public partial class MainWindow : Window
    {
        readonly Client.Client project = DataBridge.Project;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = project;
            propertyGrid.SetDataContext(project);
            // OneWay: the border only follows IsRun and never writes back to the project.
            runBorder.SetBinding(ucBlinkedBorder.BlinkProperty, new System.Windows.Data.Binding("IsRun") { Source = project, Mode = BindingMode.OneWay });
            Common.DataBridge.ViewModel = new TrendsModel();
            // AppIsLoaded is read when Loaded fires, so handlers added later still run.
            Loaded += (s, e) => DataBridge.AppIsLoaded?.Invoke();
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            // A project with no file name falls back to the Save As path.
            if (string.IsNullOrEmpty(project.FileName))
                project.SaveAs();
            else
                project.Save(project.FileName);
        }

        void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            project.SaveAs();
        }

        void Start_Click(object sender, RoutedEventArgs e)
        {
            project.Start();
        }

        void Stop_Click(object sender, RoutedEventArgs e)
        {
            project.Stop();
        }

        /// <summary>
        /// Reads a chosen archive file; its channels fill the archive list.
        /// </summary>
        void OpenArchive_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Process data archives (*.pda)|*.pda";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileReader reader = new FileReader(openFileDialog.FileName);
                // Each channel is read in full when the file is opened, and the new list replaces
                // the archive view's previous contents.
                databaseControl.DataContext = reader.Open().Select(c => new HistoricalChannel(c, reader)).ToList();
            }
        }

        void AddChart_Click(object sender, RoutedEventArgs e)
        {
            trendsView.AddChart(new ucZgChart(trendsView));
        }
    }

    /// <summary>
    /// Hands the signal of a MoveToTrendCMD on to the trends view.
    /// </summary>
    class TrendsModel : Common.BaseModel
    {
        public override object DataTransferBetweenModels(object obj)
        {
            // DataBridge.trendsView must be set before any signal arrives here.
            DataBridge.trendsView.AddSignal(obj);
            return null;
        }
    }
}
