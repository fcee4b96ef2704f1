/*
 * Places the shared DataBridge.Project node itself, captioned with its file name, as the root of a
 * Windows Forms tree.
 */
using COMMON;
using GUI.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace GUI.UControls
{
    public partial class ucProjectTreeWinForms : System.Windows.Controls.UserControl
    {


        public ucProjectTreeWinForms()
        {
            InitializeComponent();

            TreeNode projectNode = DataBridge.Project;
            projectNode.Text = DataBridge.Project.FileName;
            projectTree.Nodes.Add(projectNode);
        }
    }
}
