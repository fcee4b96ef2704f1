/*
 * Code-behind for a list of historical records. It draws a fixed ruled background behind the tree
 * and starts a drag-and-drop of a HistoricalChannel when the left button is held over a tree item
 * away from its scrollbars. Before the drag begins, the dragged object is also stored in
 * DataBridge.MovableSignal.
 */
using GUI.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GUI.UControls
{
    /// <summary>
    /// UControl реализует отображение списка исторических записей
    /// </summary>
    public partial class ucDatabaseControl : UserControl
    {
        /// <summary>
        /// Инициализация компоненты
        /// </summary>
        public ucDatabaseControl()
        {
            InitializeComponent();
            CreateBackground();
        }

        /// <summary>
        /// Создание заднего фона в зависимости от заполненности списка
        /// </summary>
        private void CreateBackground()
        {
            // 100 rows of 20 px give a fixed 2000 px of ruled background whatever the item count.
            // Each row draws only a light-gray top line (Thickness 0,1,0,0).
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

        /// <summary>
        /// Обработка события перемещения мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Movement with the left button released returns at once, so only a held button
                // can start a drag.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The position is taken relative to the sender, which is the coordinate space
                    // the hit test expects. Pressing on a scrollbar thumb therefore scrolls
                    // instead of starting a drag.
                    if (IsMouseOverScrollbar(sender, e.GetPosition(sender as IInputElement)))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                // The handler expects to be attached to TreeViewItems, whose DataContext is the
                // bound record.
                TreeViewItem item = (TreeViewItem)sender;
                object data = item.DataContext;

                // Data contexts of any other type are ignored, so only channel records can be
                // dragged.
                if (data is HistoricalChannel)
                {

                    DataBridge.MovableSignal = data;

                    // DoDragDrop blocks until the drop completes or is cancelled. The source is
                    // this control, not the item.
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
        /// Вычисление, происходит ли обработка события движения мыши в области скроллбаров
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="mousePosition"></param>
        /// <returns></returns>
        private static bool IsMouseOverScrollbar(object sender, Point mousePosition)
        {
            // The visual under the point is found, then its ancestors are walked until a ScrollBar
            // or the root is reached. A sender that is not a Visual yields false.
            if (sender is Visual)
            {
                HitTestResult test = VisualTreeHelper.HitTest(sender as Visual, mousePosition);
                if (test == null)
                    return false;
                DependencyObject obj = test.VisualHit;
                while (obj != null)
                {
                    if (obj is System.Windows.Controls.Primitives.ScrollBar)
                        return true;
                    // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so other
                    // elements, such as content elements, are stepped through with their logical
                    // parent.
                    if (obj is System.Windows.Media.Visual || obj is System.Windows.Media.Media3D.Visual3D)
                        obj = VisualTreeHelper.GetParent(obj);
                    else
                        obj = LogicalTreeHelper.GetParent(obj);
                }
            }
            return false;
        }

        /// <summary>
        /// Обработка события нажатия на кнопку мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void treeView_MouseDown(object sender, RoutedEventArgs e)
        {

        }
    }
}
