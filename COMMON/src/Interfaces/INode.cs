/*
 * Contract for a tree node that carries signals and supports selection, expansion, adding and
 * removing, moving up or down, paste, cloning and XML export into a given document.
 */
using System.Collections.ObjectModel;
using System.Xml;

namespace COMMON.Interfaces
{
    public  interface INode 
    {        
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        bool IsFirst { get; }
        bool IsLast { get; set; }
        
        ObservableCollection<SignalBase> Signals { get; }

        void AddNode();
        void RemoveNode();
        void NodeToUp();
        void NodeToDown();
        void Paste(object obj);
        bool IsParentType(object obj);
        object Clone();
        XmlElement ToXMLNode(XmlDocument doc);

    }
}
