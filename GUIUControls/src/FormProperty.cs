using System.Windows.Forms;
using ZedGraph;

namespace GUI.UControls
{
    /// <summary>
    /// Shows itself as soon as it is made: a window whose PropertyGrid edits a chart's pane.
    /// </summary>
    public class FormProperty : Form
    {
        public FormProperty(GraphPane pane)
        {
            Text = "Свойства графика";
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = pane });
            Show();
        }
    }
}
