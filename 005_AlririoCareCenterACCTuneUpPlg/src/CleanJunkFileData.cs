/*
 * Holds one junk category's byte count together with its display form (scaled size, unit and a
 * Smaller value) for data binding. Setting PureJunkFileSize recomputes the display parts through
 * TuneupUtility.ConvertSizePresent and assigns them through the other setters, so each one raises
 * its own PropertyChanged. The JunkFileSize setter in turn refreshes JunkFileSizeString.
 */
using System.ComponentModel;
using LogDebug;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class CleanJunkFileData : INotifyPropertyChanged
    {
        #region Variables 

        // Setting Page - Clean List
        private long _longPureJunkFileSize;         // The size of junk file 
        private double _dJunkFileSize;
        private string _strJunkFileUnit;
        private string _strSmaller;
        private string _strJunkFileSizeString;

        #endregion 

        #region INotifyPropertyChanged interface memeber

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { 
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion 

        #region Constructor 

        /// <summary>
        /// Defaults to zero bytes. Fields are assigned directly here, so no PropertyChanged events
        /// fire during construction.
        /// </summary>
        public CleanJunkFileData(long long_JunkFileSize = 0)
        {
            _longPureJunkFileSize = long_JunkFileSize;
            SizePresent tmpSizePresent = TuneupUtility.Instance.ConvertSizePresent(long_JunkFileSize, 2);
            _strJunkFileUnit = tmpSizePresent.Unit;
            _strSmaller = tmpSizePresent.Smaller;
            _dJunkFileSize = tmpSizePresent.Size;
            // The string form is the default ToString of the scaled size, the same text the
            // JunkFileSize setter produces later.
            _strJunkFileSizeString = tmpSizePresent.Size.ToString();
        }

        #endregion 

        #region Properties

        public string JunkFileUnit
        {
            get { return _strJunkFileUnit; }
            set {
                _strJunkFileUnit = value;
                OnPropertyChanged("JunkFileUnit"); 
            }
        }

        public string Smaller
        {
            get { return _strSmaller; }
            set
            {
                _strSmaller = value;
                OnPropertyChanged("Smaller");
            }
        }

        public long PureJunkFileSize
        {
            get { return _longPureJunkFileSize; }
            set { 
                _longPureJunkFileSize = value;
                // One assignment here raises, in order, Smaller, JunkFileUnit, JunkFileSizeString,
                // JunkFileSize and then PureJunkFileSize notifications, so bound views see the
                // display fields updated before the raw byte count.
                SizePresent tmpSizePresent = TuneupUtility.Instance.ConvertSizePresent(_longPureJunkFileSize, 2);
                this.Smaller = tmpSizePresent.Smaller;
                this.JunkFileUnit = tmpSizePresent.Unit;
                this.JunkFileSize = tmpSizePresent.Size;
                OnPropertyChanged("PureJunkFileSize");
            }
        }

        public double JunkFileSize 
        { 
            get { return _dJunkFileSize; } 
            set { 
                _dJunkFileSize = value;
                // Keeps the string form in step with the number. Setting JunkFileSizeString on its
                // own does not change JunkFileSize.
                JunkFileSizeString = _dJunkFileSize.ToString();
                OnPropertyChanged("JunkFileSize"); 
            } 
        }

        public string JunkFileSizeString
        {
            get { return _strJunkFileSizeString; }
            set { 
                _strJunkFileSizeString = value;
                OnPropertyChanged("JunkFileSizeString");
            }
        }

        #endregion 
    }
}
