/*
 * Holds a named group of Modbus signals under a device and builds it from saved XML, from
 * clipboard XML or from UI commands. Each add in this class goes through AddTag, which drops nulls
 * and sets the signal's Parent to this group. ToXMLNode writes the group back as a Group element
 * with a Name attribute, followed by each signal's own XML. The commands create blank signals,
 * remove the group from its device, open the register-array form, or paste a single signal from
 * the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using COMMON;
using COMMON.Utilites;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Xml.Linq;
using ModbusTcpClient.Forms;
using ModbusTcpClient.Utilites;
using ModbusTcpClient.Enums;

namespace ModbusTcpClient
{
    /// <summary>
    /// Each constructor creates a fresh Signals collection before anything is added, because AddTag
    /// writes into it.
    /// </summary>
    public class Mb_Group : GroupBase
    {
        public Mb_Group(Mb_Device parent)
        {
            Parent = parent;
            Signals = new ObservableCollection<SignalBase>();
        }
        public Mb_Group()
        {
            Signals = new ObservableCollection<SignalBase>();
        }
        public Mb_Group(string Name)
        {
            this.Name = Name;
            Signals = new ObservableCollection<SignalBase>();
        }
        /// <summary>
        /// Loads a saved group. Parent is set before the children are read. Each child whose tag is
        /// DiscreteInput, Coil, HoldingRegister or InputRegister becomes the matching signal type,
        /// built from that child node.
        /// </summary>
        public Mb_Group(Mb_Device parentDevice, XmlNode xmlNode)
        {
            Signals = new ObservableCollection<SignalBase>();
            Parent = parentDevice;
            Name = XmlConverters.XmlNodeToString(xmlNode, "Name");
            foreach (XmlNode Subnode in xmlNode.ChildNodes)
            {
                switch (Subnode.Name)
                {
                    case "DiscreteInput":
                        MbDiscreteInput DiscreteInput = new MbDiscreteInput(Subnode);
                        AddTag(DiscreteInput);
                        break;

                    case "Coil":
                        MbCoil Coil = new MbCoil(Subnode);
                        AddTag(Coil);
                        break;

                    case "HoldingRegister":
                        MbHoldingRegister HoldingRegister = new MbHoldingRegister(Subnode);
                        AddTag(HoldingRegister);
                        break;

                    case "InputRegister":
                        MbInputRegister inputRegister = new MbInputRegister(Subnode);
                        AddTag(inputRegister);
                        break;
                    // Unrecognised child elements are skipped rather than failing the load.
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Builds a group from clipboard XML; the device it is added to becomes its Parent.
        /// </summary>
        public Mb_Group(XElement xElement)
        {
            Signals = new ObservableCollection<SignalBase>();
            // Throws NullReferenceException if the element has no Name attribute, since
            // XElement.Attribute returns null for a missing attribute.
            this.Name = xElement.Attribute("Name").Value;
            IEnumerable<XElement> childs = xElement.Elements();
            foreach (XElement ch in childs)
            {
                // Children that are not recognised signal tags come back as null, and AddTag skips
                // them.
                SignalBase newTag = CreateMbsignalFromClipboard(ch);
                AddTag(newTag);
            }
        }
        public override XmlElement ToXMLNode(XmlDocument xdoc)
        {
            // The element has a Name attribute, and each signal's own element is appended in the
            // order of Signals.
            XmlElement groupElement = xdoc.CreateElement("Group");
            COMMON.Utilites.AppUtilites.AddXMLAtribut(groupElement, "Name", this.Name);
            foreach (SignalBase signal in Signals)
            {
                XmlElement tagElem = signal.ToXMLNode(xdoc);
                groupElement.AppendChild(tagElem);
            }
            return groupElement;
        }
       
        /// <summary>
        /// Ignoring null lets a failed clipboard conversion pass straight through. A non-null tag
        /// is re-parented to this group before it joins Signals.
        /// </summary>
        public void AddTag(SignalBase tag)
        {
            if (tag != null)
            {
                tag.Parent = this;
                Signals.Add(tag);
            }
        }
        /// <summary>
        /// Maps one clipboard element to a signal by its tag name. Registers read SymbolName,
        /// MbAddress, Format, Factor and Offset, while coils and discrete inputs read only
        /// SymbolName and MbAddress. A missing attribute throws NullReferenceException and
        /// unparsable text throws FormatException. MbAddress must lie in 0 to 65535, or
        /// ushort.Parse throws OverflowException. Any other tag name returns null.
        /// </summary>
        internal SignalBase CreateMbsignalFromClipboard(XElement xElement)
        {
            if (xElement.Name == "HoldingRegister")
            {
                MbHoldingRegister mbHoldingRegister = new MbHoldingRegister();
                mbHoldingRegister.SymbolName = xElement.Attribute("SymbolName").Value;
                mbHoldingRegister.Address = ushort.Parse(xElement.Attribute("MbAddress").Value);
                mbHoldingRegister.Format = xElement.Attribute("Format").Value;
                // double.Parse uses the current culture, so Factor and Offset must be written in
                // that culture's number format.
                mbHoldingRegister.Factor = double.Parse(xElement.Attribute("Factor").Value);
                mbHoldingRegister.Offset = double.Parse(xElement.Attribute("Offset").Value);
                return mbHoldingRegister;
            }else if ( xElement.Name == "InputRegister")
            {
                MbInputRegister inputRegister = new MbInputRegister();
                inputRegister.SymbolName = xElement.Attribute("SymbolName").Value;
                inputRegister.Address = ushort.Parse(xElement.Attribute("MbAddress").Value);
                inputRegister.Format = xElement.Attribute("Format").Value;
                inputRegister.Factor = double.Parse(xElement.Attribute("Factor").Value);
                inputRegister.Offset = double.Parse(xElement.Attribute("Offset").Value);
                return inputRegister;
            }
            else if (xElement.Name == "DiscreteInput")
            {
                MbDiscreteInput discreteInput = new MbDiscreteInput();
                discreteInput.SymbolName = xElement.Attribute("SymbolName").Value;
                discreteInput.Address = ushort.Parse(xElement.Attribute("MbAddress").Value);
                return discreteInput;
            }
            else if (xElement.Name == "Coil")
            {
                MbCoil coil = new MbCoil();
                coil.SymbolName = xElement.Attribute("SymbolName").Value;
                coil.Address = ushort.Parse(xElement.Attribute("MbAddress").Value);
                return coil;
            }
            else return null;
        }
        /// <summary>
        /// Each getter call returns a new command that can always execute. It adds a discrete input
        /// named by CreateTagName.
        /// </summary>
        public ICommand CreateInputCMD
        {
            get
            {
                return new DelegateCommand(obj => {
                    MbDiscreteInput newSig = new MbDiscreteInput();
                    newSig.SymbolName = CreateTagName();
                    AddTag(newSig);
                }, o => true);
            }
        }
        /// <summary>
        /// Same pattern as CreateInputCMD, adding a coil.
        /// </summary>
        public ICommand CreateCoilCMD
        {
            get
            {
                return new DelegateCommand(obj => {
                    MbCoil newSig = new MbCoil();
                    newSig.SymbolName = CreateTagName();
                    AddTag(newSig);
                }, o => true);
            }
        }
        /// <summary>
        /// Same pattern, adding an input register.
        /// </summary>
        public ICommand CreateInputRegisterCMD
        {
            get
            {
                return new DelegateCommand(obj => {
                    MbInputRegister newSig = new MbInputRegister();
                    newSig.SymbolName = CreateTagName();
                    AddTag(newSig);
                }, o => true);
            }
        }
        /// <summary>
        /// Same pattern, adding a holding register.
        /// </summary>
        public ICommand CreateHoldingRegisterCMD
        {
            get
            {
                return new DelegateCommand(obj => {
                    MbHoldingRegister newSig = new MbHoldingRegister();
                    newSig.SymbolName = CreateTagName();
                    AddTag(newSig);
                }, o => true);
            }
        }
        /// <summary>
        /// Removes this group from its device's Groups collection, so Parent must be set. The
        /// clipboard constructor leaves Parent to whatever adds the group.
        /// </summary>
        public ICommand DeleteCMD
        {
            get
            {
                return new DelegateCommand(obj => {
                    Parent.Groups.Remove(this);
                }, o => true);
            }
        }
        /// <summary>
        /// Opens the register-array form non-modally. The form receives this group.
        /// </summary>
        public ICommand AddRegistersArrayCMD
        {
            get
            {
                return new DelegateCommand(obj => {
                    var form = new FormAddMbRegistersArray(this);
                    form.Show();
                }, o => true);
            }
        }
        /// <summary>
        /// Clipboard text must be a single XML element; other text pastes nothing.
        /// </summary>
        public override ICommand PasteCmd
        {
            get
            {
                return new DelegateCommand(obj => {
                    string clipboardText = System.Windows.Clipboard.GetText();
                    XElement xel;
                    // Only XmlException is caught. Text that parses but is not a known signal
                    // element becomes null, which AddTag ignores. A known element with missing or
                    // bad attributes still throws out of the command.
                    try { xel = XElement.Parse(clipboardText); } catch (XmlException) { return; }
                    var sig = CreateMbsignalFromClipboard(xel);
                    AddTag(sig);

                }, o => true);
            }
        }




    }
}
