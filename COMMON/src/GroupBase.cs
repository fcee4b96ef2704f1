/*
 * Group node between a device and its signals. It keeps an ordered signal collection, renumbers
 * each signal's Index on every read, and removes or reorders itself within its parent device's
 * Groups. Tags are added through AddTag, which links them back to the group, and CreateTagName
 * finds an unused default name. Signals move through the clipboard as XML text: CopyCmd writes
 * this group's XML, and PasteCmd parses a signal and adds it. Selection walks Parent to the device
 * and on to the driver's project.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using System.Windows.Input;
using System.Windows;
using System.Xml.Linq;
using System.Collections.Generic;
using COMMON.Interfaces;
using COMMON.Utilites;

namespace COMMON
{
    public partial class GroupBase : INotifyPropertyChanged, INode
    {
        public DeviceBase Parent;

        /// <summary>
        /// Computed from the current position on every read, unlike IsLast, which caches its value
        /// and refreshes only when assigned.
        /// </summary>
        public bool IsFirst { get { return this.Parent.Groups.IndexOf(this) == 0; } }

        bool isLast = false;
        public bool IsLast
        {
            get { return isLast; }
            set
            {
                // The assigned value is ignored; the flag is recomputed from the group's position
                // in the device.
                isLast = (Parent.Groups[Parent.Groups.Count - 1] == this);
                OnPropertyChanged("IsLast");
            }
        }

        ObservableCollection<SignalBase> _signals = new ObservableCollection<SignalBase>();

        public ObservableCollection<SignalBase> Signals
        {
            get
            {
                // Renumbers the signals 0 to Count-1 on each read. After the first of three
                // signals is removed, the remaining two read as 0 and 1.
                for (int i = 0; i < _signals.Count; i++)
                {
                    _signals[i].Index = i;
                }

                return _signals;
            }
            // Replacing the collection does not set each signal's Parent; AddTag does that for
            // single signals.
            set { this._signals = value; }
        }

        public void AddNode()
        {

        }
        public void RemoveNode()
        {
            Parent.Groups.Remove(this);
        }

        public void NodeToUp()
        {
            Parent.Groups.MoveItem(this, -1);
        }

        public void NodeToDown()
        {
            Parent.Groups.MoveItem(this, 1);
        }

        public void Paste(object obj)
        {

        }

        public object Clone()
        {
            return null;
        }

        public virtual XmlElement ToXMLNode(XmlDocument xdoc)
        {
            return null;
        }

        bool _isSelected = false;

        public bool IsParentType(object obj)
        {
            // Answers true only for a DeviceBase.
            return (obj is DeviceBase);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (_isSelected == true)
                {
                    // Goes through Device and then its driver, so both links and the driver's
                    // project must be set before selecting.
                    this.Driver.project.SelectedNode = this;
                }
                OnPropertyChanged("IsSelected");
            }
        }

        bool isExpanded = false;

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        #region Private

        private DeviceBase Device
        {
            get { return Parent; }
        }

        private DriverBase Driver
        {
            get { return this.Device.Parent; }
        }
        #endregion
        #region PROPERTY

        private string name = "Group 0";
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Only the constructors taking a DeviceBase set Parent. Groups made with the others need
        /// Parent assigned before RemoveNode, IsFirst, IsLast or selection are used.
        /// </summary>
        public GroupBase(DeviceBase parent)
        {
            Parent = parent;
            Signals = new ObservableCollection<SignalBase>();
        }

        public GroupBase()
        {
            Signals = new ObservableCollection<SignalBase>();
        }

        public GroupBase(string Name)
        {
            this.Name = Name;
            Signals = new ObservableCollection<SignalBase>();
        }

        public GroupBase(DeviceBase parentDevice, XmlNode node)
        {
            this.Signals = new ObservableCollection<SignalBase>();
            Parent = parentDevice;
        }
        #endregion

        #region public method

        public void AddTag(SignalBase tag)
        {
            // A null tag is ignored. Otherwise Parent is set before the add, so the signal can
            // already reach its group, device and driver.
            if (tag != null)
            {
                tag.Parent = this;
                Signals.Add(tag);
            }
        }

        public string CreateTagName()
        {
            // Tries Tag1 to Tag999 in order and returns the first name that no signal uses as its
            // SymbolName, compared exactly: with Tag1 and Tag3 present it returns Tag2. When all
            // 999 are taken it returns an empty string. Each candidate rescans every signal, and
            // each read of Signals renumbers them.
            for (int i = 1; i < 1000; i++)
            {
                string name = String.Format("Tag{0}", i);
                bool isUsed = false;

                foreach (SignalBase tag in Signals)
                {
                    if (tag.SymbolName == name)
                    {
                        isUsed = true;
                        break;
                    }
                }

                if (!isUsed)
                    return name;
            }

            return string.Empty;
        }



        #endregion

        #region Commands
        public ICommand DeleteCmd
        {
            get
            {
                return new DelegateCommand(
                    obj =>
                    {
                        // Removes the group directly, as RemoveNode does; selection is not moved
                        // to another node.
                        this.Parent.Groups.Remove(this);
                    },
                    obj => true);
            }
        }
        public ICommand CopyCmd
        {
            get
            {
                return new DelegateCommand(
                    obj =>
                    {
                        var x = this.ToXMLNode(new XmlDocument());
                        // Round-tripping through XElement reformats the element's XML as indented
                        // text before it goes to the clipboard.
                        var xml = XElement.Parse(x.OuterXml).ToString();

                        Clipboard.SetText(xml);
                    },
                    obj => true);
            }
        }
        public virtual ICommand PasteCmd
        {
            get
            {
                return new DelegateCommand(
                    obj =>
                    {
                        // Clipboard text that is not well-formed XML pastes nothing. An element
                        // kind that Parse does not build yields null, which AddTag drops.
                        var xml = Clipboard.GetText();
                        XElement x;
                        try { x = XElement.Parse(xml); } catch (XmlException) { return; }
                        var signal = SignalBase.Parse(x);

                        AddTag(signal);
                    },
                    obj => true);
            }
        }
        #endregion



        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion

    }


}
