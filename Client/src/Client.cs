/*
 * Holds a project made of communication drivers, a tag archive and an optional OPC UA server, and
 * presents it as the root node of a tree view with bindable commands. Open reads an XML file in
 * which the TagLogging child configures the archive and every other child becomes a driver; Save
 * writes the same layout back. Drivers and Nodes are two lists that are always changed together,
 * so the tree and the driver list match. Start and Stop run the drivers, the archive and the
 * server in a fixed order. Property setters raise PropertyChanged so bound views refresh.
 */
using COMMON;
using COMMON.Interfaces;
using COMMON.Utilites;
using Opc.UaFx.Server;
using PDA;
using PDA.Manager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;

namespace Client
{
   public class Client : Common.BaseModel, Common.Interfaces.IProject, INode, Common.IClonable, INotifyPropertyChanged
   {
      private   object             selectedNode;
      #region SelectedNode
      /// <summary>
      /// The node currently chosen in the tree; the project itself becomes the value when
      /// IsSelected is set to true.
      /// </summary>
      public object SelectedNode
      {
         get => selectedNode;
         set
         {
            selectedNode = value;
            // ChangedSelectedNode is raised before PropertyChanged, so event handlers see the new
            // node before bindings update.
            ChangedSelectedNode?.Invoke(value);
            OnPropertyChanged("SelectedNode");
         }
      }

      /// <summary>
      /// Created only by Start when EnableOpcUAServer is true; Stop stops whichever instance was
      /// created last.
      /// </summary>
      private OpcServer                               OpcServer;

      public event Action<object>                     ChangedSelectedNode;

      private string                                  fileName          = "";
      public string FileName
      {
         get => fileName;
         set { fileName = value; OnPropertyChanged("FileName"); }
      }

      private bool                                    isRun             = false;
      public bool IsRun
      {
         get => isRun;
         set { isRun = value; OnPropertyChanged("IsRun"); }
      }

      private bool                                    isModifided       = false;
      public bool IsModifided
      {
         get => isModifided;
         set { isModifided = value; OnPropertyChanged("IsModifided"); }
      }

      private bool                                    _enableOpcUAServer = false;
      public   bool EnableOpcUAServer
      {
         get => _enableOpcUAServer;
         set
         {
            _enableOpcUAServer = value;
            OnPropertyChanged("EnableOpcUAServer");
         }
      }

      private bool                                    _enableTagLogging = false;
      public bool EnableTagLogging
      {
         get => _enableTagLogging;
         set { _enableTagLogging = value; OnPropertyChanged("EnableTagLogging"); }
      }

      /// <summary>
      /// Endpoint address passed to the OPC UA server each time Start creates one.
      /// </summary>
      private string                                  _OPCUAEndPoint    = @"opc.tcp://localhost:4840/";
      public string OPCUAEndPoint
      {
         get => _OPCUAEndPoint;
         set {_OPCUAEndPoint = value;OnPropertyChanged("OPCUAEndPoint");}
      }


      /// <summary>
      /// Builds a new collection on every read by flattening each driver's Signals in driver order,
      /// so adding to or removing from the result does not change any driver.
      /// </summary>
      public ObservableCollection<SignalBase>         Signals
      {
         get
         {
            ObservableCollection<SignalBase> signals = new ObservableCollection<SignalBase>();
            foreach (var driver in Drivers)
            {
               foreach (var channel in driver.Signals)
               {
                  signals.Add(channel);
               }
            }
            return signals;
         }
      }

      /// <summary>
      /// Loaded from the TagLogging element by Open and written first by Save; Close does not reset
      /// it.
      /// </summary>
      private ArchiveManager                          tagLogging        = new ArchiveManager();
      public ArchiveManager TagLogging
      {
         get => tagLogging;
         set => tagLogging = value;
      }
      /// <summary>
      /// Every add or remove here is matched by the same change to Nodes.
      /// </summary>
      private ObservableCollection<DriverBase>        drivers           = new ObservableCollection<DriverBase>();
      public ObservableCollection<DriverBase> Drivers
      {
         get => drivers;
         set => drivers = value;
      }
      #endregion

      public Client()
      {
      }

      /// <summary>
      /// Replaces the current project. Close runs first, so drivers from the previous project never
      /// mix with the loaded ones. A file that cannot be read, or that names an unknown driver,
      /// leaves the project closed and the error is thrown on to the caller.
      /// </summary>
      public void Open(string filename)
      {
         Close();
         XmlDocument document = new XmlDocument();
         try
         {
            document.Load(filename);
            XmlElement xmlElement = document.DocumentElement;
            // Every child other than TagLogging is treated as a driver, so element order in the
            // file sets driver order in the tree.
            foreach (XmlNode childNode in xmlElement)
            {
               if (childNode.Name == "TagLogging")
               {
                  TagLogging.LoadFromXML(childNode);
               }
               else
               {
                  // GetDriverBase returns null for an unrecognised Protocol; that is turned into
                  // an XmlException, which the catch below handles by closing and rethrowing.
                  DriverBase driverBase = Utilites.Utilites.GetDriverBase(childNode)
                     ?? throw new XmlException("Unknown driver protocol \"" + XmlConverters.XmlNodeToString(childNode, "Protocol") + "\"");
                  // The driver gets a back reference to this project before it is added to both
                  // lists.
                  driverBase.project = this;
                  Drivers.Add(driverBase);
                  driverBase.Text = driverBase.Name;
                  Nodes.Add(driverBase);
                  // Set only when the file holds at least one driver, so a file with only
                  // TagLogging leaves FileName empty.
                  FileName = filename;
               }
            }
            // Marks the project root as selected, which also sets SelectedNode to this.
            IsSelected = true;
         }
         catch (Exception) { Close(); throw; }
      }

      /// <summary>
      /// Answering Yes saves to the current FileName, or asks for one when the project has none.
      /// The project is closed whichever answer is given.
      /// </summary>
      public void  CreateProject()
      {
         DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Вы желаете сохранить текущий проект?", "", MessageBoxButtons.YesNo);
         if (dialogResult == DialogResult.Yes)
         {
            // If SaveAs is cancelled nothing is saved, yet Close below still runs.
            if (string.IsNullOrEmpty(FileName)) SaveAs(); else Save(FileName);
         }
         Close();
      }

      public bool OpenBrouse()
      {
         OpenFileDialog openFileDialog = new OpenFileDialog();
         openFileDialog.Filter = "PDL project files (*.iocf)|*.iocf";
         if (openFileDialog.ShowDialog() == DialogResult.OK)
         {
            // Load errors are shown in a message box titled with the file name, and false is
            // returned; true means the file opened.
            try { Open(openFileDialog.FileName); }
            catch (Exception e) { System.Windows.Forms.MessageBox.Show(e.Message, openFileDialog.FileName); return false; }
            return true;
         }
         return false;
      }

      #region commands
      /// <summary>
      /// Clears the project without asking about saving, unlike CreateProject.
      /// </summary>
      public   ICommand                   CreateProjectCMD      => new DelegateCommand(obj =>              { Close(); Drivers.Clear(); },       obj => true);
      public   ICommand                   CloseProjectCMD       => new DelegateCommand(obj =>              { Close(); },                 obj => true);
      public   ICommand                   OpenProjectCMD        => new DelegateCommand(obj =>              { OpenBrouse(); },            obj => true);
      /// <summary>
      /// A new dialog is shown each time; the archive directory changes only when the user confirms
      /// a folder.
      /// </summary>
      public   ICommand                   ChangeDirectoryArchivesCMD
                                                                => new DelegateCommand(obj =>              { System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                                                                                                               folderBrowserDialog.Description = "Выбор директории для хранения архивов значений процесса";
                                                                                                               if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                                                                                                               {
                                                                                                                  TagLogging.Directory = folderBrowserDialog.SelectedPath;
                                                                                                               }},         obj => true);
      public   ICommand                   PasteCmd             => new DelegateCommand(obj => { },                           obj => true);
      public   ICommand                   CopyCmd              => new DelegateCommand(obj => { },                           obj => true);

      /// <summary>
      /// Empties the drivers, the tree and the file name, but leaves TagLogging and the run state
      /// unchanged.
      /// </summary>
      public   void Close()
      {
         Drivers.Clear();
         Nodes.Clear();
         FileName = string.Empty;
      }

      private bool SimaticDriverIsExist()
      {
         foreach (var driver in Drivers)
         {
            if (driver is Simatic.S7_Driver)
               return true;
         }
         return false; 
      }
      /// <summary>
      /// Its CanExecute allows adding only when no S7_Driver is in Drivers, so the command adds at
      /// most one; drivers loaded by Open are not limited this way.
      /// </summary>
      public ICommand AddSimaticDriverCMD => new DelegateCommand(obj =>
      {
         var driver = new Simatic.S7_Driver();
         driver.project = this;
         Drivers.Add(driver);
         driver.Text = driver.Name;
         Nodes.Add(driver);
      }, obj => !SimaticDriverIsExist());
      private bool ModbusDriverIsExist()
      {
         foreach (var driver in Drivers)
         {
            if (driver is ModbusTcpClient.Mb_Driver)
               return true;
         }
         return false;
      }

      /// <summary>
      /// Same rule as the Simatic command, applied to Mb_Driver.
      /// </summary>
      public ICommand AddModbusTCPDriverCMD => new DelegateCommand(obj =>
      {
         var driver = new ModbusTcpClient.Mb_Driver();
         driver.project = this;
         Drivers.Add(driver);
         driver.Text = driver.Name;
         Nodes.Add(driver);
      }, obj => !ModbusDriverIsExist());

      public ICommand AddModbusTCPDriver => new DelegateCommand(obj =>
      {
      }, obj => true);

      private bool _isSelected = false;
      /// <summary>
      /// Setting false leaves SelectedNode at its last value; only true changes it.
      /// </summary>
      public bool IsSelected
      {
         get => _isSelected;
         set
         {
            _isSelected = value;
            if (_isSelected)
            {
               SelectedNode = this;
            }
            OnPropertyChanged("IsSelected");
         }
      }

      private bool isExpanded = true;
      public bool IsExpanded
      {
         get => isExpanded;
         set
         {
            isExpanded = value;
            OnPropertyChanged("IsExpanded");
         }
      }

      public bool IsFirst => throw new NotImplementedException();

      public bool IsLast {get => throw new NotImplementedException(); 
                          set => throw new NotImplementedException(); }

      /// <summary>
      /// FileName is updated only after Save returns, so a failed write keeps the old name.
      /// </summary>
      public void SaveAs()
      {
         System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
         saveFileDialog.Filter = "Project file (*.iocf)|*.iocf";
         if (saveFileDialog.ShowDialog() == DialogResult.OK)
         {
            Save(saveFileDialog.FileName);
            FileName = saveFileDialog.FileName;
         }
      }
      /// <summary>
      /// Builds the whole document in memory and writes it in one call; it does not change
      /// FileName.
      /// </summary>
      public void Save(string filename)
      {
         XmlDocument document = new XmlDocument();
         XmlElement rootElement = document.CreateElement("Project");
         document.AppendChild(rootElement);
         // TagLogging goes first, followed by drivers in list order, the layout Open reads back.
         XmlElement tlg_xml = TagLogging.ToXMLNode(document);
         rootElement.AppendChild(tlg_xml);
         foreach (var driver in Drivers)
         {
            XmlElement node = driver.ToXMLNode(document);
            rootElement.AppendChild(node);
         }
         document.Save(filename);
      }
      #endregion

      /// <summary>
      /// Gathers the signals that have IsRunEnable set, from all drivers, for the archive.
      /// </summary>
      private IEnumerable<IChannel> GetArchiveSignals()
      {
         var list = new List<IChannel>();
         foreach (var signal in this.Signals)
         {
            if (signal.IsRunEnable)
            {
               list.Add(signal);
            }
         }
         return list;
      }

      public event   Action                              ClientStarting;

      public event   Action                              ClientStoping;

      /// <summary>
      /// Drivers start first, then the archive is given its signals and started, then the OPC UA
      /// server when enabled; IsRun and ClientStarting come last.
      /// </summary>
      public void Start()
      {
         foreach (var driver in Drivers)
         {
            driver.Start();
         }
         // The signal list is taken at start time, so signals enabled later are not archived until
         // the next Start.
         var channels = GetArchiveSignals();
         TagLogging.SetSignals(channels);
         TagLogging.Start();
         if (EnableOpcUAServer)
         {
            OpcServer = new OpcServer(OPCUAEndPoint);
            OpcServer.Start();
         }
         IsRun = true;
         ClientStarting?.Invoke();
      }

      /// <summary>
      /// Shuts down in reverse order to Start: archive first, then server, then drivers, and only
      /// then clears IsRun and raises ClientStoping.
      /// </summary>
      public void Stop()
      {
         // The archive is stopped before it is closed.
         TagLogging?.Stop();
         TagLogging?.Close();
         OpcServer?.Stop();
         foreach (var driver in Drivers)
         {
            driver.Stop();
         }
         IsRun = false;
         ClientStoping?.Invoke();
      }

      #region InotifyPropertyChange
      public event   PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged(string property)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
      }
      #endregion

      #region INode

      public void AddNode()
      {
         throw new NotImplementedException();
      }

      public void RemoveNode()
      {
         throw new NotImplementedException();
      }

      public void NodeToUp()
      {
         throw new NotImplementedException();
      }

      public void NodeToDown()
      {
         throw new NotImplementedException();
      }
      public void Paste(object obj)
      {
         throw new NotImplementedException();
      }
      public bool IsParentType(object obj)
      {
         throw new NotImplementedException();
      }
      public object Clone()
      {
         throw new NotImplementedException();
      }

      /// <summary>
      /// The cast means only DriverBase nodes are accepted; any other INode throws
      /// InvalidCastException before either list changes.
      /// </summary>
      public void RemoveNode(INode node)
      {
         Drivers.Remove((DriverBase)node);
         Nodes.Remove((DriverBase)node);
      }

      public XmlElement ToXMLNode(XmlDocument doc)
      {
         throw new NotImplementedException();
      }
      #endregion
   }
}
