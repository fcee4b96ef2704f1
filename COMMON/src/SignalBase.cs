/*
 * Leaf signal (tag) node. It holds a symbol name, address, type, status value and display flags,
 * and raises PropertyChanged when they are edited. Status raises ChangeValue when it is set to a
 * value not equal to the current one. The signal reaches its group, device and driver through
 * Parent chains, so it must sit in a linked group before FullName, selection or reordering are
 * used. Parse builds a signal from XML, CopyCmd writes it to the clipboard through ToXMLNode, and
 * decoding and writing values go through virtual BuildStatus, Write and CreateChannel, which do
 * nothing here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using System.Windows.Input;
using System.Windows;
using System.Xml.Linq;
using PDA.Manager;
using PDA;
using Common;
using COMMON.Interfaces;
using COMMON.Utilites;

namespace COMMON
{
    public partial class SignalBase : BaseModel, IChannel, INode
    {
        public PDA.ChannelWriter channelWriter;

        bool isLast = false;
        public bool IsFirst { get { return false; } }

        public bool IsLast
        {
            get { return (isLast); }
            // The setter discards its value, so isLast keeps its initial false here.
            set {; }
        }

        private SignalTypes signalType = SignalTypes.REAL;
        public SignalTypes SignalType
        {
            get { return signalType; }
            set
            {
                signalType = value;
                OnPropertyChanged("SignalType");
            }
        }

        public virtual ObservableCollection<SignalBase> Signals
        {
            get
            {
                // Wraps this signal alone and resets its Index to 0 as a side effect, so a signal
                // answers Signals as a group or device does.
                Index = 0;
                return new ObservableCollection<SignalBase>() { this };
            }
        }

        public static SignalBase Parse(XElement xElement)
        {
            // Chooses by element name without a namespace. Only HoldingRegister builds a signal;
            // InputRegister, Coil and any other name return null. The SymbolName, MbAddress,
            // Format, Factor and Offset attributes must all be present, or reading .Value throws
            // NullReferenceException. The result has no Parent until AddTag sets one.
            if (xElement.Name == "HoldingRegister")
            {
                var signal = new AnalogSignalBase();
                signal.SymbolName = xElement.Attribute("SymbolName").Value;
                signal.Address = xElement.Attribute("MbAddress").Value;
                signal.Format = xElement.Attribute("Format").Value;
                // double.Parse uses the current culture. Where the comma is the decimal separator,
                // "0.5" reads as 5, and other non-numeric text throws FormatException.
                signal.Factor = double.Parse(xElement.Attribute("Factor").Value);
                signal.Offset = double.Parse(xElement.Attribute("Offset").Value);
                return signal;
            }
            else if (xElement.Name == "InputRegister")
            {

            }
            else if (xElement.Name == "Coil")
            {

            }
            return null;
        }

        #region INode Members

        public ICommand CopyCmd
        {
            get
            {
                return new DelegateCommand(
                    obj =>
                    {
                        var x = this.ToXMLNode(new XmlDocument());
                        // Reformats the XML from ToXMLNode as indented text and puts it on the
                        // clipboard, in the form that GroupBase.PasteCmd parses back.
                        var xml = XElement.Parse(x.OuterXml).ToString();

                        Clipboard.SetText(xml);
                    },
                    obj => true);
            }
        }
        public ICommand PasteCmd
        {
            get
            {
                return new DelegateCommand(
                    obj =>
                    {
                        
                    },
                    obj => true);
            }
        }

        public virtual XmlElement ToXMLNode(XmlDocument xdoc)
        {
            return null;
        }

        public void AddNode()
        {

        }

        public void RemoveNode()
        {
            // Removes this signal from its group's collection, so Parent must be set.
            Parent.Signals.Remove(this);
        }

        public void NodeToUp()
        {
            Parent.Signals.MoveItem(this, -1);
        }

        public void NodeToDown()
        {
            Parent.Signals.MoveItem(this, 1);
        }

        public void Paste(object obj)
        {

        }

        public bool IsParentType(object obj)
        {
            return (obj is DeviceBase);
        }

        bool _isSelected = false;
        bool isExpanded = false;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (_isSelected == true)
                {
                    // Walks the group, device and driver to reach the project, so every link in
                    // that chain must be set.
                    this.Driver.project.SelectedNode = this;
                }
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
        #endregion

        private GroupBase Group
        {
            get { return Parent; }
        }

        private DeviceBase Device
        {
            get { return this.Parent.Parent; }
        }

        private DriverBase Driver
        {
            get { return this.Device.Parent; }
        }

        public int Index { get; set; }
        string symbolName = "";
        public string SymbolName
        {
            get { return symbolName; }
            set
            {
                // FullName is built from SymbolName, so both changes are announced. Renaming the
                // group or device does not announce FullName from here.
                symbolName = value;
                OnPropertyChanged("SymbolName");
                OnPropertyChanged("FullName");
            }
        }

        string address = "";
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                OnPropertyChanged("Address");
            }
        }

        [Browsable(false)]
        public string FullName
        {
            get
            {
                // Joins device, group and symbol names with dots: "DeviceX", "Group 0" and "Tag1"
                // give "DeviceX.Group 0.Tag1". Browsable(false) hides it from property grids.
                return Parent.Parent.Name + "." + Parent.Name + "." + SymbolName;
            }
        }

        string description = string.Empty;

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        bool isRunEnable = true;
        public bool IsRunEnable
        {
            get
            {
                return isRunEnable;
            }
            set
            {
                isRunEnable = value;
                OnPropertyChanged("IsRunEnable");
            }
        }

        bool isOpcVisible = true;

        public bool IsOpcVisible
        {
            get
            {
                return isOpcVisible;
            }
            set
            {
                isOpcVisible = value;
                OnPropertyChanged("IsOpcVisible");
            }
        }

        public int Lenght { get; set; }

        /// <summary>
        /// The device that owns this signal's group, the same object as the private Device
        /// property.
        /// </summary>
        public DeviceBase device { get { return this.Parent.Parent; } }
        public int StartByteAddress { get; set; }

        string statusText = string.Empty;
        public string StatusText
        {
            get { return statusText; }
            set
            {
                statusText = value;
                OnPropertyChanged("StatusText");
            }
        }
        
        object status = 0;
        public object Status
        {
            get
            {
                return status;
            }
            set
            {
                // ChangeValue gets the new value before the field is updated, so handlers that
                // read Status still see the old value. Equals compares type as well as value, so
                // replacing the initial boxed int 0 with a double 0.0 counts as a change.
                if (status.Equals(value) == false)
                {
                    if (ChangeValue != null) ChangeValue(value);
                }
                this.status = value;
            }
        }

        public string ChannelName { get { return SymbolName; } }
        public int ChannelNr { get; set; }

        public GroupBase Parent { get; set; }

        public event Action<object> ChangeValue;

        public event Action<object> DataUpdated;

        #region TrendQuery
        /// <summary>
        /// Just in case (if it will be necessary)
        /// </summary>
        public int GetDigit(string text)
        {
            // Joins every digit found anywhere in the text and parses the result: "Tag12a3" gives
            // 123. Text with no digits, or a number too large for an int, makes TryParse fail and
            // return 0.
            string number = "";

            foreach (char ch in text.ToCharArray())
            {
                if (Char.IsDigit(ch))
                {
                    number += ch.ToString();
                }
            }

            int num = 0;

            Int32.TryParse(number, out num);

            return num;
        }
        #endregion
        #region method

        /// <summary>
        /// Receives a byte buffer and the offset at which to decode this signal's value; the base
        /// ignores both.
        /// </summary>
        public virtual void BuildStatus(byte[] bytes, int offset)
        {

        }

        public virtual bool Write(object value)
        {
            // The base overloads write nothing and report failure with false.
            return false;
        }

        public virtual bool Write(string value)
        {
            return false;
        }

        public object OldStatus = null;

        #endregion
        #region Commands
        public ICommand DeleteCmd
        {
            get
            {
                return new DelegateCommand(
                    obj =>
                    {
                        // Before removal, the signal just above is selected, which moves the
                        // project's selection to it. Deleting the first signal selects nothing.
                        int index = Parent.Signals.IndexOf(this);
                        if (index > 0)
                        {
                            SignalBase n = Parent.Signals[index - 1];
                            n.IsSelected = true;
                        }
                        Parent.Signals.Remove(this);
                    },
                    obj => true);
            }
        }

        /// <summary>
        /// Using only for trend to add tags to records
        /// </summary>
        public ICommand MoveToTrendCMD
        {
            get
            {
                return new DelegateCommand(
                                    obj =>
                                    {
                                        // The cast throws InvalidCastException if the shared view
                                        // model is not a BaseModel. The signal is handed to that
                                        // model's DataTransferBetweenModels.
                                        var viewModel = (BaseModel)DataBridge.ViewModel;
                                        viewModel.DataTransferBetweenModels(this);
                                    },
                    obj => (true));
            }
        }
        #endregion

        public void ChangeValueInvoke(object ov,object nv)
        {
            // The old value is not used, and unlike the Status setter this raises ChangeValue
            // without comparing the values or storing the new one.
            ChangeValue?.Invoke(nv);
        }

        public void DataUpdatedInvoke(object signal)
        {
            DataUpdated?.Invoke(signal);
        }

        /// <summary>
        /// Binds the signal to a channel of a new archive file; the Modbus signals override it.
        /// </summary>
        public virtual ChannelWriter CreateChannel(FileCreator fileCreator, float timebase = 0.1f)
        {
            return null;
        }

        public virtual void WriteDataToProcessArchive()
        {
            
        }
    }
}
