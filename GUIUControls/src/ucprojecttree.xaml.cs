#pragma warning disable CS0169, CS0649

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using COMMON;
using System.Windows.Media.TextFormatting;
using FontStyle = System.Windows.FontStyle;
using Control = System.Windows.Controls.Control;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Input.Manipulations;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using GUI.Models;

namespace GUI.UControls
{
    /// <summary>
    /// Interaction logic for ucProjectTree.xaml
    /// </summary>
    public partial class ucProjectTree : UserControl
    {
        

        public ucProjectTree()
        {
            InitializeComponent();
            CreateBackground();
        }

        private void CreateBackground()
        {
            // The background is fixed at 100 rows of 20 px, which is 2000 px, each with only a
            // light-gray top line. It does not depend on how many nodes the tree holds.
            for (int i = 0; i < 100; i++)
            {
                Border bd = new Border();
                bd.Background = Brushes.White;
                bd.BorderThickness = new Thickness(0, 1, 0, 0);
                bd.BorderBrush = Brushes.LightGray;
                bd.Height = 20;
                backgroundConeiner.Children.Add(bd);
            }
        }

        public void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Only movement with the left button held can start a drag; otherwise the handler
                // returns.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The point is taken relative to the sender to match the hit test, so dragging
                    // a scrollbar scrolls instead.
                    if (IsMouseOverScrollbar(sender, e.GetPosition(sender as IInputElement)))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                    TreeViewItem item = (TreeViewItem) sender;
                    object data = item.DataContext;

                    // Only SignalBase data contexts, including derived types, start a drag; other
                    // nodes are ignored.
                    if (data is SignalBase)
                    {

                        DataBridge.MovableSignal = data;

                        // This call blocks until the drop ends, with this control as the drag
                        // source.
                        DragDrop.DoDragDrop(this,
                            data,
                            DragDropEffects.Copy | DragDropEffects.Move);
                    }
            }
            catch (NullReferenceException)
            {

            }
        }

        /// <summary>
        /// The hit visual and its ancestors are walked upward; finding a ScrollBar returns true,
        /// and reaching the root or a non-Visual sender returns false.
        /// </summary>
        private static bool IsMouseOverScrollbar(object sender, Point mousePosition)
        {
            if (sender is Visual)
            {
                HitTestResult test = VisualTreeHelper.HitTest(sender as Visual, mousePosition);
                if (test == null)
                    return false;
                DependencyObject obj = test.VisualHit;
                while (obj != null)
                {
                    if (obj is ScrollBar)
                        return true;
                    // Non-visual nodes cannot be passed to VisualTreeHelper.GetParent, so they are
                    // stepped through with the logical tree.
                    if (obj is Visual || obj is Visual3D)
                        obj = VisualTreeHelper.GetParent(obj);
                    else
                        obj = LogicalTreeHelper.GetParent(obj);
                }
            }
            return false;
        }

        public void treeView_MouseDown(object sender, RoutedEventArgs e)
        {

        }
    }
}
