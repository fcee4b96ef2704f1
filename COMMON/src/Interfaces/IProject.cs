/*
 * Contract for a project that holds drivers and the selected node, removes nodes and opens files.
 */
using System.Collections.ObjectModel;

namespace Common.Interfaces
{
    public interface IProject
    {
        object SelectedNode { get; set; }
        ObservableCollection<COMMON.DriverBase> Drivers { get; set; }
        void RemoveNode(COMMON.Interfaces.INode node);
        void Open(string filename);
    }
}
