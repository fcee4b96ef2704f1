/*
 * Shared base for the tree's model classes: a Windows Forms TreeNode that raises PropertyChanged
 * for data binding, carries an untyped DataBag and builds default names. DataTransferBetweenModels
 * returns null unless a subclass overrides it.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Common
{
    public class BaseModel : TreeNode, INotifyPropertyChanged
    {
        public string DefaultName;
        public TreeNodeCollection TreeNodes
        {
            get { return null; }
        }

        public object DataBag { get; set; }

        public string GetDefaultName(int index)
        {
            // Appends the index to DefaultName: "Group" and 2 give "Group2".
            return string.Format("{0}{1}", DefaultName, index);
        }

        public virtual object DataTransferBetweenModels(object obj)
        {
            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
