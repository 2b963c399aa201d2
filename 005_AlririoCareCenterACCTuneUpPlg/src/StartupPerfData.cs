/*
 * Holds one startup entry's data for a WPF list: its icon, process IDs, descriptive text, measured
 * CPU and disk figures, startup location, registry value kind and the chosen action (enable, delay
 * or disable). Every settable property with a backing field stores it and raises PropertyChanged
 * so bound views refresh. Read-only views are derived from two pieces of state: the impact level
 * and the action together give localized display text from the MUIStringStartupPerfData singleton
 * and a sortable rank, the action alone gives selector indexes, and the static TuneupManager.win7
 * flag chooses which of two control sets is visible. Setting Action or Appimpact also raises
 * notices for the dependent display text, so those setters are the ones to use when the list must
 * refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Win32;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
     #region StartupPerfData
    /// <summary>
    /// Create startup performance data. This will delivery to the ACM for display.
    /// </summary>
    public class StartupPerfData:INotifyPropertyChanged
    {
        #region Notify PropertyChanged member
        /// <summary>
        /// Raised by the setters below; views bound to an instance subscribe here to learn which
        /// property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Sends a change notice carrying the given property name; with no subscribers it does
        /// nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public StartupPerfData()
        {
            // The chained assignment gives all six text fields the same empty value, so a fresh
            // instance has no null text in these fields.
            _FileDescription = _Command = _ParentName = _AliasName = _strProductName = _strPublisher= string.Empty;
            _CPUtime = _DiskUtilization = 0;
            _ProcessID = _RootID = _ParentID = 0;
            // NotMeasured is the starting level, so AppImpactShow returns the NotMeasured text and
            // AppImpactNumber returns "6" until another level is set.
            _AppImpact = ApplicationImactLevel.NotMeasured;
            _Boottype = StartupType.other;
            _regType = RegistryValueKind.None ;
            // Enable is the default action, which maps to 0 in ActionIndex, ActionIndexWin7 and
            // both Priority properties.
            _enAction = OperationTypes.Enable;
            _intActionIndex = 0;
            _AppImpcatShow = ApplicationImactLevel.NotMeasured;
            _strIndex = "";

            // Hidden, unlike Collapsed, keeps the warning's layout space reserved in WPF, so
            // showing it later does not shift the layout.
            _bShowWarning = Visibility.Hidden;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public StartupPerfData(string name)
        {
            // All six text fields take the given name, so a row can be built from one string; the
            // boot type is HKCU Run, which ConvertBoottype reports as Registry.
            _FileDescription = _Command = _ParentName = _AliasName = _strProductName = _strPublisher=  name;
            _CPUtime = _DiskUtilization = 0;
            _ProcessID = _RootID = _ParentID = 0;
            _AppImpact = ApplicationImactLevel.NotMeasured;
            _Boottype = StartupType.Reg_HKCURun;
            _regType = RegistryValueKind.None;
            _enAction = OperationTypes.Enable;
            _intActionIndex = 0;
            _AppImpcatShow = ApplicationImactLevel.NotMeasured;
            _strIndex = "123";

            _bShowWarning = Visibility.Hidden;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bitimg_Img"></param>
        /// <param name="ProcessID"></param>
        /// <param name="FileDescription"></param>
        /// <param name="CPUtime"></param>
        /// <param name="DiskUtilization"></param>
        /// <param name="FileFullpath"></param>
        /// <param name="Command"></param>
        /// <param name="AppImpact"></param>
        /// <param name="ParentName"></param>
        /// <param name="RootID"></param>
        /// <param name="ParentID"></param>
        /// <param name="BootType"></param>
        public StartupPerfData(ImageSource bitimg_Img,
                                    int ProcessID, string FileDescription, 
                                    string ProductName, string Publisher,
                                    double CPUtime, double DiskUtilization,
                                    string FileFullpath, string Command,
                                    ApplicationImactLevel AppImpact, string ParentName,
                                    int RootID, int ParentID, StartupType BootType,
                                    string AliasName,
                                    RegistryValueKind regType = RegistryValueKind.None,
                                    OperationTypes en_Action = OperationTypes.Enable )
        {
            // Copies each argument into its field without checking it; regType and en_Action fall
            // back to None and Enable when the caller omits them.
            _BitImg = bitimg_Img;
            _ProcessID = ProcessID;
            _FileDescription = FileDescription;
            _CPUtime = CPUtime;
            _DiskUtilization = DiskUtilization;
            _FileFullpath = FileFullpath;
            _Command = Command;
            _AppImpact = AppImpact;
            _ParentName = ParentName;
            _RootID = RootID;
            _ParentID = ParentID;
            _Boottype = BootType;
            _AliasName = AliasName;
            _regType = regType;
            _enAction = en_Action;
            _strPublisher = Publisher;
            _strProductName = ProductName;
            // Appimpact here is the property, which returns _AppImpact assigned above, so this
            // copies the AppImpact argument and must stay after that assignment.
            _AppImpcatShow = Appimpact;
            // Index and the action index are not taken from the arguments; ActionIndex recomputes
            // its value from en_Action whenever it is read.
            _strIndex = "";
            _intActionIndex = 0;

  
            _bShowWarning = Visibility.Hidden;
        }
        #endregion
        #region Property
        #region Warning
        /// <summary>
        /// Backs Warning; every constructor starts it Hidden.
        /// </summary>
        private Visibility _bShowWarning;
        /// <summary>
        /// get or set the visibility for system items
        /// </summary>
        public Visibility Warning
        {
            get { return _bShowWarning; }
            set
            {
                _bShowWarning = value; 
                this.OnPropertyChanged("Warning");
            }
        }
        #endregion
        #region Index
        private string _strIndex;
        /// <summary>
        /// get or set the Index
        /// </summary>
        public string Index
        {
            get { return _strIndex; }
            set 
            { 
                _strIndex = value; 
                this.OnPropertyChanged("Index");
            }
        }
        #endregion
        #region BitImg
        /// <summary>
        /// Only the full constructor sets the icon, so the other two leave it null until Bitimg is
        /// assigned.
        /// </summary>
        private ImageSource _BitImg;
        /// <summary>
        /// Get or set the BitImg
        /// </summary>
        public ImageSource Bitimg
        {
            get
            {
                return _BitImg;
            }
            set
            {
                _BitImg = value;
                this.OnPropertyChanged("Bitimg");
            }
        }
        #endregion
        #region Processid
        /// <summary>
        /// Process, root and parent IDs all start at 0 unless passed to the full constructor.
        /// </summary>
        private int _ProcessID;
        /// <summary>
        /// Get or set the Processid
        /// </summary>
        public int Processid
        {
            get
            {
                return _ProcessID;
            }
            set
            {
                _ProcessID = value;
                this.OnPropertyChanged("Processid");
            }
        }
        #endregion
        #region Rootid
        private int _RootID;
        /// <summary>
        /// Get or set the Rootid
        /// </summary>
        public int Rootid
        {
            get
            {
                return _RootID;
            }
            set
            {
                _RootID = value;
                this.OnPropertyChanged("Rootid");
            }
        }
        #endregion
        #region Parentid
        private int _ParentID;
        /// <summary>
        /// Get or set the Parentid
        /// </summary>
        public int Parentid
        {
            get
            {
                return _ParentID;
            }
            set
            {
                _ParentID = value;
                this.OnPropertyChanged("Parentid");
            }
        }
        #endregion
        #region Filename
        private string _FileDescription;
        /// <summary>
        /// Get or set the Filename
        /// </summary>
        public string FileDescription
        {
            get
            {
                
                return _FileDescription;
            }
            set
            {
                _FileDescription = value;
                this.OnPropertyChanged("Filename");
            }
        }
        #endregion
        #region ProductName
        private string _strProductName;
        /// <summary>
        /// Get or set the ProductName
        /// </summary>
        public string ProductName
        {
            get
            {

                return _strProductName;
            }
            set
            {
                _strProductName = value;
                this.OnPropertyChanged("ProductName");
            }
        }
        #endregion
        #region Publisher
        private string _strPublisher;
        /// <summary>
        /// Get or set the Publisher
        /// </summary>
        public string Publisher
        {
            get
            {

                return _strPublisher;
            }
            set
            {
                _strPublisher = value;
                this.OnPropertyChanged("Publisher");
            }
        }
        #endregion
        #region CPUtime
        /// <summary>
        /// Stored as given; nothing in this class turns CPU time or disk use into an impact level,
        /// which arrives through Appimpact or AppImpactShow instead.
        /// </summary>
        private double _CPUtime;
        /// <summary>
        /// Get or set the CPUtime
        /// </summary>
        public double CPUtime
        {
            get
            {
                return _CPUtime;
            }
            set
            {
                _CPUtime = value;
                this.OnPropertyChanged("CPUtime");
            }
        }
        #endregion
        #region Diskutilization
        private double _DiskUtilization;
        /// <summary>
        /// Get or set the Diskutilization
        /// </summary>
        public double Diskutilization
        {
            get
            {
                return _DiskUtilization;
            }
            set
            {
                _DiskUtilization = value;
                this.OnPropertyChanged("Diskutilization");
            }
        }
        #endregion
        #region Boottype
        /// <summary>
        /// Starts as StartupType.other in the default constructor and Reg_HKCURun in the named one;
        /// ConvertBoottype groups this value into a label.
        /// </summary>
        private StartupType _Boottype;
        /// <summary>
        /// Get or set the Boottype
        /// </summary>
        public StartupType Boottype
        {
            get
            {
                return _Boottype;
            }
            set
            {
                _Boottype = value;
                this.OnPropertyChanged("Boottype");
            }
        }
        #endregion
        #region ConvertBoottype
        /// <summary>
        /// Get the Startup type as category as  Registry Folder Removed
        /// </summary>
        public string ConvertBoottype
        {
            // Maps the startup location to a group label: the six Run and RunOnce registry types
            // give "Registry", the two startup-folder types give "Folder", removed gives
            // "Removed", and any other type, such as the default constructor's other, gives an
            // empty string.
            get
            {
                // Give back the category as  Registry
                if (_Boottype == StartupType.Reg_HKCURun ||
                    _Boottype == StartupType.Reg_HKCURunOnce ||
                    _Boottype == StartupType.Reg_HKLMRun ||
                    _Boottype == StartupType.Reg_HKLMRunOnce ||
                    _Boottype == StartupType.Reg_HKLMWow6432Run ||
                    _Boottype == StartupType.Reg_HKLMWow6432RunOnce)
                {
                    return "Registry";
                }

                // Give back the category as  Folder
                else if (_Boottype == StartupType.FolderCommonAppdata ||
                         _Boottype == StartupType.FolderAppdata)
                {
                    return "Folder";
                }

                // Give back the category as  Removed
                else if (_Boottype == StartupType.removed)
                {
                   return "Removed";
                }

                // defaut setting
                else
                {
                    return "";
                }
            }
        }
        #endregion
        #region Aliasname
        private string _AliasName;
        /// <summary>
        /// Get or set the Aliasname
        /// </summary>
        public string Aliasname
        {
            get
            {
                return _AliasName;
            }
            set
            {
                _AliasName = value;
                this.OnPropertyChanged("Aliasname");
            }
        }
        #endregion
        #region Commanddata
        private string _Command;
        /// <summary>
        /// Get or set the Commanddata
        /// </summary>
        public string Commanddata
        {
            get
            {
                return _Command;
            }
            set
            {
                _Command = value;
                this.OnPropertyChanged("Commanddata");
            }
        }
        #endregion
        #region Parentname
        private string _ParentName;
        /// <summary>
        /// Get or set the Parentname
        /// </summary>
        public string Parentname
        {
            get
            {
                return _ParentName;
            }
            set
            {
                _ParentName = value;
                this.OnPropertyChanged("Parentname");
            }
        }
        #endregion
        #region AppImpcat
        /// <summary>
        /// Measured impact level; read by AppImpactShow and AppImpactNumber, and written by
        /// Appimpact or by parsing text in the AppImpactShow setter.
        /// </summary>
        private ApplicationImactLevel _AppImpact;

        /// <summary>
        /// Set in each constructor to the level the entry starts with.
        /// </summary>
        private ApplicationImactLevel _AppImpcatShow;
        /// <summary>
        /// Get or set the AppImpcat
        /// </summary>
        public string AppImpactShow
        {
            // The action wins over the level: a delayed or disabled app shows the None text
            // whatever was measured, so a VeryHigh app set to Delay shows None; otherwise each of
            // the six levels maps to its localized string.
            get
            {
                // if startup type is disable or delay, should not show numeric
                if (_enAction == OperationTypes.Delay ||
                    _enAction == OperationTypes.Disable)
                {
                    return MUIStringStartupPerfData.Instance.None;
                }
                        

                if (_AppImpact == ApplicationImactLevel.VeryHigh)
                {
                    return MUIStringStartupPerfData.Instance.VeryHigh;
                }

                if (_AppImpact == ApplicationImactLevel.High)
                {
                    return MUIStringStartupPerfData.Instance.High;
                }

                if (_AppImpact == ApplicationImactLevel.Medium)
                {
                    return MUIStringStartupPerfData.Instance.Medium;
                }

                if (_AppImpact == ApplicationImactLevel.Low)
                {
                    return MUIStringStartupPerfData.Instance.Low;
                }

                if (_AppImpact == ApplicationImactLevel.None)
                {
                    return MUIStringStartupPerfData.Instance.None;
                }

                if (_AppImpact == ApplicationImactLevel.NotMeasured)
                {
                     return MUIStringStartupPerfData.Instance.NotMeasured;
                }

                       // Reached only for a level outside the six names tested above; the enum's
                       // own name is returned untranslated.
                       return _AppImpact.ToString() ;
            }
            set
            {

                // Parses the text case-insensitively, so "high" and "High" both give High; a name
                // that is not a level, or null, makes Enum.Parse throw before the assignment,
                // leaving the level unchanged.
                _AppImpact = (ApplicationImactLevel)Enum.Parse(typeof(ApplicationImactLevel), value, true);
                this.OnPropertyChanged("AppImpactShow");
            }
        }
        #endregion

        #region AppImpcatNumber
        /// <summary>
        /// Get or set the AppImpact for numeric ,this will uses to sort
        /// </summary>
        public string AppImpactNumber
        {
            // Returns the rank as a string from "1" for VeryHigh to "6" for NotMeasured; delayed
            // and disabled apps get "5", the same rank as None, so they sort together with
            // no-impact apps. Single digits keep string order equal to numeric order.
            get
            {
                // if startup type is disable or delay, should not show numeric
                if (_enAction == OperationTypes.Delay ||
                    _enAction == OperationTypes.Disable)
                {
                    return 5+"";
                }
                if (_AppImpact == ApplicationImactLevel.VeryHigh)
                {
                    return 1+"";
                }

                if (_AppImpact == ApplicationImactLevel.High)
                {
                    return 2 + "";
                }

                if (_AppImpact == ApplicationImactLevel.Medium)
                {
                    return 3+"";
                }

                if (_AppImpact == ApplicationImactLevel.Low)
                {
                    return 4 + "";
                }

                if (_AppImpact == ApplicationImactLevel.None)
                {
                    return 5 + "";
                }

                if (_AppImpact == ApplicationImactLevel.NotMeasured)
                {
                     return 6 + "";
                }
                // Fallback for a level not listed above, returning its name rather than a digit.
                return _AppImpact.ToString();

            }
        }
        #endregion
        #region Appimpact
        /// <summary>
        /// Get or set the Appimpact
        /// </summary>
        public ApplicationImactLevel Appimpact
        {
            get
            {
                return _AppImpact;
            }
            set
            {
                // The display text is derived from this level, so AppImpactShow is announced along
                // with Appimpact to refresh bound labels.
                _AppImpact = value;
                this.OnPropertyChanged("Appimpact");
                this.OnPropertyChanged("AppImpactShow");
            }
        }
        #endregion
        #region Filefullpath
        /// <summary>
        /// Full path of the app; the default and named constructors leave it null, and only the
        /// full constructor sets it.
        /// </summary>
        private string _FileFullpath;
        /// <summary>
        /// Get or set the Filefullpath
        /// </summary>
        public string Filefullpath
        {
            get
            {
                return _FileFullpath;
            }
            set
            {
                _FileFullpath = value;
                this.OnPropertyChanged("Filefullpath");
            }
        }
        #endregion
        #region Regtype
        /// <summary>
        /// Kind of registry value behind the entry; None unless the full constructor is given a
        /// kind or Regtype is set.
        /// </summary>
        private RegistryValueKind _regType;
        /// <summary>
        /// Get or set the Regtype
        /// </summary>
        public RegistryValueKind Regtype
        {
            get
            {
                return _regType;
            }
            set
            {
                _regType = value;
                this.OnPropertyChanged("Regtype");
            }
        }
        #endregion
        #region Action
        /// <summary>
        /// Chosen action; drives AppImpactShow, AppImpactNumber and every index and priority
        /// property below.
        /// </summary>
        private OperationTypes _enAction;
        /// <summary>
        /// Get or set the Action
        /// </summary>
        public OperationTypes Action
        {
            get
            {
                return _enAction;
            }
            set
            {
                // Besides Action, AppImpactShow is announced because delayed or disabled apps
                // switch to the None text when the action changes.
                _enAction = value;
                this.OnPropertyChanged("Action");
                this.OnPropertyChanged("AppImpactShow");
                this.OnPropertyChanged("Priority");
            }
        }
        #endregion 
        #region Priority
        /// <summary>
        /// Shared by ActionIndex and ActionIndexWin7, which both overwrite it from _enAction when
        /// read, so reading either one changes what the field holds.
        /// </summary>
        private int _intActionIndex;

        /// <summary>
        /// Get or set the Priority
        /// </summary>
        public int ActionIndex
        {
            get
            {
                // Derives the index from the action: Enable gives 0, Delay 1, Disable 2, and
                // anything else 0, e.g. a Disable entry returns 2.
                switch (_enAction)
                {
                    case OperationTypes.Enable:
                        {
                            _intActionIndex = 0;
                        }
                        break;
                    case OperationTypes.Delay:
                        {
                            _intActionIndex = 1;
                        }
                        break;
                    case OperationTypes.Disable:
                        {
                            _intActionIndex = 2;
                        }
                        break;
                    default:
                        {
                            _intActionIndex = 0;
                        }
                        break;
                }

                return _intActionIndex;
            }

            // Stores the index and announces it but leaves Action as it is; the next read
            // recomputes the index from Action.
            set
            {
                _intActionIndex = value;
                this.OnPropertyChanged("ActionIndex");
            }
        }

        /// <summary>
        /// Two-value counterpart of ActionIndex, computed from the same action.
        /// </summary>
        public int ActionIndexWin7
        {
            get
            {
                // Disable gives 1 and every other action, Delay included, gives 0, so a delayed
                // app reads as 0 here, the same as an enabled one.
                switch (_enAction)
                {
                    case OperationTypes.Enable:
                        {
                            _intActionIndex = 0;
                        }
                        break;
                  
                    case OperationTypes.Disable:
                        {
                            _intActionIndex = 1;
                        }
                        break;
                    default:
                        {
                            _intActionIndex = 0;
                        }
                        break;
                }

                return _intActionIndex;
            }

            // Stores and announces the value without touching Action; the next read recomputes it
            // from Action.
            set
            {
                _intActionIndex = value;
                this.OnPropertyChanged("ActionIndexWin7");
            }
        }

        
 
        /// <summary>
        /// Same mapping as ActionIndex, Enable 0, Delay 1, Disable 2, but kept in a local, so
        /// reading it leaves _intActionIndex untouched.
        /// </summary>
        public int Priority_W7Later
        {
            get
            {
                int nIndex = 0;
                switch (_enAction)
                {
                    case OperationTypes.Enable:
                        {
                            nIndex = 0;
                        }
                        break;
                    case OperationTypes.Delay:
                        {
                            nIndex = 1;
                        }
                        break;
                    case OperationTypes.Disable:
                        {
                            nIndex = 2;
                        }
                        break;
                    default:
                        {
                            nIndex = 0;
                        }
                        break;
                }

                return nIndex;
            }

            // Assignments through this setter are discarded; the value always comes from Action.
            set
            {
         
            }
        }

        /// <summary>
        /// Only Disable gives 1 and all other actions give 0, the same mapping as ActionIndexWin7
        /// without writing the shared field.
        /// </summary>
        public int Priority_W7
        {
            get
            {
                int nIndex = 0;
                switch (_enAction)
                {

                    case OperationTypes.Disable:
                        {
                            nIndex = 1;
                        }
                        break;
                    default:
                        {
                            nIndex = 0;
                        }
                        break;
                }

                return nIndex;
            }

            set
            {
            }
        }

        public Visibility Visibility_W7Later
        {
            // Visible unless TuneupManager.win7 is true; Visibility_W7 returns the opposite, so
            // exactly one of the two control sets shows at a time.
            get
            {
                Visibility nVi = Visibility.Visible;

                if (TuneupManager.win7 == true)
                {
                    nVi = Visibility.Collapsed;
                }

                return nVi;
            }

            // Assignments are discarded; the value always follows the static Windows 7 flag.
            set
            {
            }
        }

        public Visibility Visibility_W7
        {
            get
            {
                // Starts Collapsed and becomes Visible only when the Windows 7 flag is set, the
                // reverse of Visibility_W7Later.
                Visibility nVi = Visibility.Collapsed;

                if (TuneupManager.win7 == true)
                {
                    nVi = Visibility.Visible;
                }

                return nVi;
            }

            set
            {
            }
        }

        #endregion
        #endregion
    }
    #endregion
}// namespace Alririo.CareCenter.ACCTuneUpPlg
