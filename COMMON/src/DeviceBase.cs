/*
 * Device node in a driver, device, group and signal tree. It holds an ordered list of groups,
 * flattens their signals into one indexed list, and removes or reorders itself through its parent
 * driver's Devices collection. Selection is reported to the driver's project, so Parent and that
 * project must be set before IsSelected is set true. Serialization, cloning, pasting and the
 * polling loop are virtual or empty members that return null or do nothing here.
 */
using COMMON.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Xml;
using COMMON.Utilites;
using System.Collections.Generic;
using System.Threading;

namespace COMMON
{
    public partial class DeviceBase : Common.BaseModel, INode
    {
        private string name = "DeviceX";
        private bool isrun = false;
        private ObservableCollection<GroupBase> groups = new ObservableCollection<GroupBase>();
        public Thread ProccesStream;

        public DeviceBase()
        {

        }
        /// <summary>
        /// Alias for Parent. IsSelected reads the project through it, so selecting fails with a
        /// NullReferenceException while Parent is unset, as it is after the parameterless
        /// constructor.
        /// </summary>
        private DriverBase Driver { get { return Parent; } }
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

        public bool IsRun
        {
            get { return isrun; }
            set { isrun = value; }
        }

        public int moduleNr { get; set; }
        public DriverBase Parent { get; set; }

        public ObservableCollection<GroupBase> Groups
        {
            get { return groups; }
            set { groups = value; }
        }

        public ObservableCollection<SignalBase> Signals
        {
            get
            {
                // Builds a new collection on every read and numbers Index across all groups in
                // order: groups holding 2 and 3 signals give indices 0 to 4. This overwrites the
                // per-group numbering that GroupBase.Signals assigns, so Index holds whichever
                // numbering was read last.
                int i = 0;
                var observableCollection = new ObservableCollection<SignalBase>();
                foreach (var g in Groups)
                {
                    foreach (var signalBase in g.Signals)
                    {
                        signalBase.Index = i;
                        observableCollection.Add(signalBase);
                        i++;
                    }
                }
                return observableCollection;
            }
        }

        public virtual void loop()
        {

        }
        public ICommand DeleteCommand
        {
            get
            {
                // A new command object is built on each read. It removes this device from its
                // driver, which has the same effect as DeleteCmd.
                return new DelegateCommand(
                    obj =>
                    {
                        this.Parent.Devices.Remove(this);
                    },
                    obj => true);
            }
        }

        public DeviceBase(DriverBase driver)
        {
            this.Parent = driver;
        }
        bool _isSelected = false;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (_isSelected == true)
                {
                    // Only selecting updates the project; clearing the flag leaves SelectedNode
                    // pointing here.
                    this.Driver.project.SelectedNode = this;
                }
                OnPropertyChanged("IsSelected");
            }
        }

        bool _isExpanded = true;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        bool isFirst = false;

        public bool IsFirst
        {
            get { return isFirst; }
            set
            {
                // The assigned value is ignored. Any set recomputes the flag from the device's
                // position, and the getter returns that cached result until the next set.
                isFirst = (Parent.Devices[0] == this);
                OnPropertyChanged("IsFirst");
            }
        }
        bool isLast = false;

        public bool IsLast
        {
            get { return isLast; }
            set
            {
                // Same pattern as IsFirst, comparing against the last device in the driver's list.
                isLast = (Parent.Devices[Parent.Devices.Count - 1] == this);
                OnPropertyChanged("IsLast");
            }
        }

        public bool IsParentType(object obj)
        {
            return false;
        }

        public void AddNode()
        {

        }
        public void RemoveNode()
        {
            Parent.Devices.Remove(this);
        }

        public void NodeToUp()
        {
            Parent.Devices.MoveItem(this, -1);
        }

        public void NodeToDown()
        {
            Parent.Devices.MoveItem(this, 1);
        }

        public void Paste(object obj)
        {

        }

        public virtual XmlElement  ToXMLNode(XmlDocument xdoc)

          { return null; }

        public virtual object Clone()
        {
            return null;
        }

        public T SClone<T>()
        {
            // Returns default(T), which is null for reference types.
            return default(T);
        }

        public ICommand DeleteCmd
        {
            get
            {
                return new DelegateCommand(
                    obj =>
                    {
                        this.RemoveNode();
                    },
                    obj => true);
            }
        }
    }
}
