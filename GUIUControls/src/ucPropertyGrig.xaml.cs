/*
 * Shows an object in a property grid that follows the SelectedObject dependency property. When
 * SelectedObject changes, Callback clears pContent and sets the new value on a later dispatcher
 * pass. Each pContent change raises PropertyChanged for the element named grid, whose DataContext
 * is this control. SetDataContext binds SelectedObject one-way to a source's SelectedNode.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GUI.UControls
{
    /// <summary>
    /// Interaction logic for ucPropertyGrig.xaml
    /// </summary>
    public partial class ucPropertyGrig : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Binds two-way by default, so a binding without an explicit mode can write back to its
        /// source; SetDataContext overrides this with OneWay.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(ucPropertyGrig), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Callback));
        private static void Callback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Clearing first drops the old item; the new one arrives later through the UI thread's
            // queue, in the order the selections were made.
            ucPropertyGrig pgrid = (ucPropertyGrig)dependencyObject;
            pgrid.pContent = null;
            pgrid.Dispatcher.BeginInvoke(new System.Action(() => { pgrid.pContent = args.NewValue; }));
        }
        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// Backing field for pContent; null between a selection change and the queued update.
        /// </summary>
        object pcontent = null;

        public object pContent
        {
            get {
               return pcontent; 
            }
            set
            {

                pcontent = value;
                OnPropertyChanged("pContent");
            }
        }

        public ucPropertyGrig()
        {
            InitializeComponent();
            // Lets bindings inside grid resolve pContent against this instance.
            this.grid.DataContext = this;
        }

        public void SetDataContext(object DataContextObj)
        {
            // The source is fixed, so this reads DataContextObj.SelectedNode, and each update it
            // delivers runs Callback.
            var selectedNodeBinding = new Binding { Source = DataContextObj, Path = new PropertyPath("SelectedNode"), Mode = BindingMode.OneWay };
            this.SetBinding(ucPropertyGrig.SelectedObjectProperty, selectedNodeBinding);
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
