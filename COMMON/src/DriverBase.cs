/*
 * Driver node at the root of a device tree. It holds the project reference, its devices, a name, a
 * delay and a run flag, and exposes one renumbered signal list across all devices. AddNode creates
 * a device linked back to this driver, so selection and deletion on that device can reach the
 * driver and its project. Start, Stop and ToXMLNode are virtual and do nothing or return null
 * here.
 */
using COMMON.Interfaces;
using Common;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Xml;

namespace COMMON
{
    using COMMON.Utilites;

    #region CLASS DriverBase
    public class DriverBase : BaseModel, INode
    {
        /// <summary>
        /// Must be assigned before IsSelected is set true here or on any device, group or signal
        /// below. All of them reach the project through this field.
        /// </summary>
        public Common.Interfaces.IProject project;

        #region PROPERTY
        private string name;
        private int delay;
        private bool _isrun;
        #endregion

        #region Node Members
        bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (_isSelected == true)
                {
                    project.SelectedNode = this;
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

        ObservableCollection<DeviceBase> devices = new ObservableCollection<DeviceBase>();
        public ObservableCollection<DeviceBase> Devices
        {
            get { return devices; }
            set { devices = value; }
        }

        public ObservableCollection<SignalBase> Signals
        {
            get
            {
                // Concatenates each device's flattened list, then numbers the whole result from 0.
                // With devices holding 3 and 2 signals, the second device's first signal gets
                // Index 3. This overwrites the numbering the device-level read just assigned.
                int i = 0;
                var observableCollection = new ObservableCollection<SignalBase>();
                foreach (var device in Devices)
                {
                    foreach (var signalBase in device.Signals)
                    {
                        signalBase.Index = i;
                        observableCollection.Add(signalBase);
                        i++;
                    }
                }
                return observableCollection;
            }
        }

        public void AddNode()
        {
            var device = new DeviceBase(this);
            AddDevice(device);
        }
        public void RemoveNode()
        {

        }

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
        public int Delay
        {
            get
            {
                return delay;
            }

            // Setting Delay raises no PropertyChanged, so bound views do not refresh when it
            // changes.
            set
            {
                delay = value;
            }
        }

        public bool IsRun
        {
            get { return _isrun; }
            // Raises PropertyChanged so that bound views follow the run state.
            set
            {
                _isrun = value;
                OnPropertyChanged("IsRun");
            }
        }

        public virtual void Start()
        {

        }
        public virtual void Stop()
        {

        }
        #endregion
        #region Methods

        public static SignalBase Create(XmlNode node)
        {
            return null;
        }

        private void AddDevice(DeviceBase device)
        {
            // Parent is set before the add, so anything observing Devices already sees the device
            // linked to this driver.
            device.Parent = this;
            Devices.Add(device);
        }

        public void NodeToUp()
        {

        }

        public void NodeToDown()
        {
        }

        public void Paste(object obj)
        {
        }

        public object Clone()
        {
            return null;
        }

        /// <summary>
        /// Fixed at false, and the setter discards its value, so a driver never reports itself as
        /// first or last.
        /// </summary>
        public bool IsFirst
        {
            get { return false; }
            set { }
        }

        public bool IsLast
        {
            get { return false; }
            set { }
        }

        public bool IsParentType(object obj)
        {
            return false;
        }

        public virtual XmlElement ToXMLNode(XmlDocument xdoc)
        {
            return null;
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
                        // Removes this driver from the project, whatever node is selected, and
                        // only while this driver is not running.
                        if (IsRun == false)
                            project.RemoveNode(this);
                    },
                    obj => true);
            }
        }
        #endregion

    }
    #endregion
}
