using System;
using System.ComponentModel;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// This calss is used to display startup loading indicator
    /// </summary>
    public class StartupLoading : INotifyPropertyChanged
    {
        /// <summary>
        /// Indicator value at which the score reaches +90; see the Indicator setter.
        /// </summary>
        private double _dHighestImpactWeight = 200.0f;
        public StartupLoading()
        {
            // Indicator isn't set here, so it starts at 0 while the score starts at 0, the middle
            // of the range, not the -90 that Indicator 0 would produce.
            _dStartupLoadingScore = 0;
            _iTotalLoading = 0;
            _iCurrentLoading = 0;
        }

        #region Notify PropertyChanged member
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region StartupLoading
        private double _dStartupLoadingScore;
        /// <summary>
        /// Get or set the Startup Loading
        /// </summary>
        public double StartupLoadingScore
        {
            get
            {
                // Reads are clamped to [-90, 90]; the stored value is not, so it can hold 135
                // while the getter returns 90.
                if (_dStartupLoadingScore > 90)
                    return 90;
                else if (_dStartupLoadingScore < -90)
                    return -90;
                return _dStartupLoadingScore;
            }
            set
            {
                _dStartupLoadingScore = value;
                this.OnPropertyChanged("StartupLoadingScore");
            }
        } // public double StartupLoadingScore
        #endregion

        #region TotalLoading
        private int _iTotalLoading;
        /// <summary>
        /// Get or set the Total Loading
        /// </summary>
        public int TotalLoading
        {
            get
            {
                return _iTotalLoading;
            }
            set
            {
                // Has no effect on the score; only Indicator drives it.
                _iTotalLoading = value;
                this.OnPropertyChanged("TotalLoading");
            }

        } // public int TotalLoading
        #endregion

        #region CurrentLoading
        private int _iCurrentLoading;
        /// <summary>
        /// Get or set the Current Loading
        /// </summary>
        public int CurrentLoaing
        {
            get
            {
                return _iCurrentLoading;
            }
            set
            {
                // Setting this cascades through Indicator into StartupLoadingScore, raising
                // StartupLoadingScore, Indicator and CurrentLoaing in that order.
                _iCurrentLoading = value;
                this.Indicator = _iCurrentLoading;
                this.OnPropertyChanged("CurrentLoaing");
            }
        } // public int CurrentLoaing
        #endregion

        #region Indicator
        private int _iIndicator;
        /// <summary>
        /// Get or set the Indicator
        /// </summary>
        public int Indicator
        {
            get
            {
                return _iIndicator;
            }
            set
            {
                _iIndicator = value;
                // Maps 0..200 onto -90..90: 0 gives -90, 100 gives 0, 200 gives 90. 250 gives 135
                // and -50 gives -135, which the getter reads back as 90 and -90.
                StartupLoadingScore = Convert.ToDouble(_iIndicator) * 180 / _dHighestImpactWeight - 90;
                this.OnPropertyChanged("Indicator");
            }

        } // public int Indicator
        #endregion
    } // public class StartupLoading

    /// <summary>
    /// Record the XML data for plugin hand-off to ACM.
    /// </summary>
    public class BootXMLData
    {
        private int _ProcessID;
        private double _CPUtime;
        private double _DiskUtilization;
        private string _FileFullpath;
        private string _Command;
        private string _ParentName;
        private int _RootID;
        private int _ParentID;

        /// <summary>
        /// Constructor
        /// </summary>
        public BootXMLData()
        {
            // Strings start empty here; the other constructor stores what it is passed, nulls
            // included.
            _ProcessID = _RootID = _ParentID = 0;
            _CPUtime = _DiskUtilization = 0;
            _FileFullpath = string.Empty;
            _Command = string.Empty;
            _ParentName = string.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ProcessID"></param>
        /// <param name="RootID"></param>
        /// <param name="ParentID"></param>
        /// <param name="CPUtime"></param>
        /// <param name="DiskUsage"></param>
        /// <param name="FileFullPath"></param>
        /// <param name="Command"></param>
        /// <param name="ParentName"></param>
        public BootXMLData(int ProcessID, int RootID, int ParentID, 
                                  double CPUtime, double DiskUsage, 
                                  string FileFullPath, string Command, string ParentName)
        {
            _ProcessID = ProcessID;
            _RootID = RootID;
            _ParentID = ParentID;
            _ParentName = ParentName;
            _FileFullpath = FileFullPath;
            _Command = Command;
            _CPUtime = CPUtime;
            _DiskUtilization = DiskUsage;
        }

        /// <summary>
        /// Get or set the ProcessID
        /// </summary>
        public int ProcessID
        {
            get
            {
                return _ProcessID;
            }
            set
            {
                 _ProcessID = value;
            }
        }

        /// <summary>
        /// Get or set the RootID
        /// </summary>
        public int RootID
        {
            get
            {
                return _RootID;
            }
            set
            {
                _RootID = value;
            }
        }

        /// <summary>
        /// Get or set the ParentID
        /// </summary>
        public int ParentID
        {
            get
            {
                return _ParentID;
            }
            set
            {
                _ParentID = value;
            }
        }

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
            }
        }

        /// <summary>
        /// Get or set the DiskUsage
        /// </summary>
        public double DiskUsage
        {
            get
            {
                return _DiskUtilization;
            }
            set
            {
                _DiskUtilization = value;
            }
        }

        /// <summary>
        /// Get or set the FileFullPath
        /// </summary>
        public string FileFullPath
        {
            get
            {
                return _FileFullpath;
            }
            set
            {
                _FileFullpath = value;
            }
        }

        /// <summary>
        /// Get or set the Command
        /// </summary>
        public string Command
        {
            get
            {
                return _Command;
            }
            set
            {
                _Command = value;
            }
        }

        /// <summary>
        /// Get or set the ParentName
        /// </summary>
        public string ParentName
        {
            get
            {
                return _ParentName;
            }
            set
            {
                _ParentName = value;
            }
        }
    } //public class BootXMLData
} // namespace Alririo.CareCenter.ACCTuneUpPlg
