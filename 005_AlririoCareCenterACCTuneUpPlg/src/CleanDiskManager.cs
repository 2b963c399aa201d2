/*
 * Supplies the data types and helper rules behind a disk-cleanup view that lists files by size and
 * shows drive space. The static Filter class holds exclusion tables and kilobyte size thresholds.
 * CleanDiskManager uses those tables to decide which directories and files a scan skips, finds
 * insertion indexes that keep a result list ordered by descending size, sums fixed-drive space,
 * and maps sizes to threshold labels. CleanDiskData, DiskSizeData and ScanLocationListStructure
 * are INotifyPropertyChanged view models. Their constructors and setters derive display values
 * through TuneupUtility.Instance.ConvertSizePresent or through the display strings held in the
 * MUIStringCleanDiskData singleton. Those strings are read when a ScanLocationListStructure is
 * constructed, so they need to be filled before any location entries are built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

using Alririo.CareCenter.ACCTuneUpPlg;
using LogDebug;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
  /// <summary>
  /// Static exclusion tables and size thresholds read by CleanDiskManager's FilterDirectory,
  /// FilterFiles and GetFileSizeLevel.
  /// </summary>
  internal static class Filter
  {
    /// <summary>
    /// Resolves the input with DirectoryInfo and returns the parent's full path, so "C:\a\b" gives
    /// "C:\a"; a relative input is first made absolute against the current directory.
    /// </summary>
    public  static string      getPreviousFolderPath(String input)
    {
      System.IO.DirectoryInfo dicInfo = new System.IO.DirectoryInfo(input);
      System.IO.DirectoryInfo dicParant = dicInfo.Parent;
      return dicParant.FullName;
    }

    // file/directory with rules.
    public  static string[]    l_filterDirectory = {
                                                    String.Empty,
                                                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                                    Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                                                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                                                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                    @"C:\System Volume Information",
                                                    @"C:\OEM",
                                                    @"C:\Recovery",
                                                    @"C:\MSOCache",
                                                    };

    /// <summary>
    /// Matched as a case-insensitive substring anywhere in a path by FilterDirectory, so every path
    /// that contains this segment is excluded, at any depth.
    /// </summary>
    public  static readonly string[]    l_filterDirectoryName = {
                                                    @"$Recycle.Bin",
                                                    };

    /// <summary>
    /// Compared with the whole extension, dot included, so the caller has to pass extensions in the
    /// form ".sys".
    /// </summary>
    public  static readonly string[]    l_filterFileType = {
                                                    @".sys",
                                                    };

    /// <summary>
    /// Each name is joined to the system drive name, and FilterFiles matches the result as a
    /// substring of the file path.
    /// </summary>
    public  static readonly string[]    l_filterFile = {
                                                    @"BOOTNXT",
                                                    @"bootmgr",
                                                    };
    // For converting size.
    public  static readonly int i_million = 1048576; // 1024 * 1024

    /// <summary>
    /// These thresholds are in kilobytes, not bytes: 102400 KB is 100 MB. GetFileSizeLevel divides
    /// a byte count by 1024 before comparing against them.
    /// </summary>
    public  static readonly long i_fileSize100M = 102400;     //bytes to Kbyte = 1024 * 100
    public  static readonly long i_fileSize500M = 512000;   // 1024 * 500
    public  static readonly long i_fileSize1G = 1048576;   // 1024 * 1024
    public  static readonly long i_fileSize5G = 5242880;   // 1024 * 1024 * 5
    public  static readonly long i_fileSize10G = 10485760;  // 1024 * 1024 * 10
  }
  /// <summary>
  /// Start Scaning paramters
  /// </summary>
  public class StartScanningParametersStructure
  {
    /// <summary>
    /// Set only by the constructor and exposed through getters alone, so an instance is fixed once
    /// it is built.
    /// </summary>
    string _strScanTarget;
    long   _longTotalSize;
    DriveInfo[] _pAllDrives;

    /// <summary>
    /// Construct function.
    /// </summary>
    /// <param name="str_ScanTarget"></param>
    /// <param name="long_TotalSize"></param>
    public StartScanningParametersStructure(string str_ScanTarget, long long_TotalSize, DriveInfo[] allDrives)
    {
      _strScanTarget = str_ScanTarget;
      _longTotalSize = long_TotalSize;
      _pAllDrives = allDrives;
    }

    /// <summary>
    /// Get the scan target name
    /// </summary>
    public string ScanTarget
    {
      get
      {
        return _strScanTarget;
      }
    }

    /// <summary>
    /// Get the scan the total size.
    /// </summary>
    public long TotalSize
    {
      get
      {
        return _longTotalSize;
      }
    }

    /// <summary>
    /// Get all drives information.
    /// </summary>
    public DriveInfo[] AllDrives
    {
      get
      {
        return _pAllDrives;
      }
    }
  }

  /// <summary>
  /// MUI string - CleanDiskData.xaml.cs
  /// </summary>
  public class MUIStringCleanDiskData
  {
    /// <summary>
    /// Lazily created singleton; Instance checks for null, locks, then checks again, so concurrent
    /// first calls still produce only one shared object.
    /// </summary>
    private static MUIStringCleanDiskData _pMUIString = null;
    private static readonly object _pInstanceLock = new object();
    private static string NAME = @"[MUIStringCleanDiskData] ";

    public static MUIStringCleanDiskData Instance

    {
      get
      {
        if (_pMUIString == null)
        {
          lock (_pInstanceLock)
          {
            if (_pMUIString == null)
            {
              _pMUIString = new MUIStringCleanDiskData();
            }
          }
        }
        return MUIStringCleanDiskData._pMUIString;
      }

    }

    /// <summary>
    /// The constructor is public, so code that calls it directly gets a separate object that
    /// Instance never returns.
    /// </summary>
    public MUIStringCleanDiskData()
    {

    }

    /// <summary>
    /// Plain settable display strings with no change notification; bindings that have already read
    /// them will not see later changes.
    /// </summary>
    public string DiskCleanerTips { get; set; }
    public string Name { get; set; }
    public string Size { get; set; }
    public string LastAccess { get; set; }
    public string StartScan { get; set; }
    public string Location { get; set; }
    public string Scanning { get; set; }
    public string FileCannotDeleteReason { get; set; }
    public string FileCannotDelete { get; set; }
    public string FilterSizeName { get; set; }
    public string NoFileGreaterThan { get; set; }
    // locations.
    public string AllName { get; set; }
    public string DesktopName { get; set; }
    public string DownloadsName { get; set; }
    public string MylibrariesName { get; set; }
    public string HowItWorks { get; set; }
  }

  /// <summary>
  /// Add data to Remain List Structure - RemainData.xaml.cs
  /// </summary>
  public class AddDataToListStructure
  {

    /// <summary>
    /// Holds a file, a visibility flag and its icon, all fixed at construction with no setters.
    /// </summary>
    FileInfo _pFileInfo;
    bool _bIsShow;
    Icon _icon;
    public AddDataToListStructure(FileInfo filedata, bool isShow, Icon myIcon)
    {
      _pFileInfo = filedata;
      _bIsShow = isShow;
      _icon = myIcon;
    }

    public FileInfo FileInfo
    {
      get
      {
        return _pFileInfo;
      }
    }

    public bool IsShow
    {
      get
      {
        return _bIsShow;
      }
    }

    public Icon IconImage
    {
      get
      {
        return _icon;
      }
    }
  }
  // For Scan Location List - RemainDisk.xaml.cs
  public class ScanLocationListStructure : System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Property changed event
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Event change handler
    /// </summary>
    /// <param name="propertyName"></param>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// ShowName is the text displayed; ConstantName is the key compared against the special
    /// location names and drive names in GetDiskSizefromLocationList.
    /// </summary>
    private string _strShowName = string.Empty;
    private string _strConstantName = string.Empty;

    /// <summary>
    /// Picks the display text once, at construction. The four special names are compared
    /// case-insensitively; any other name is treated as a drive and converted by DiskNameConvert.
    /// Setting ConstantName later does not recompute ShowName.
    /// </summary>
    public ScanLocationListStructure(string ConstantName)
    {
      _strConstantName = ConstantName;

      //to check if ConsatntName is All,Desktop,Downloads or MyLibraries
      if (ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase))
      {
        _strShowName = MUIStringCleanDiskData.Instance.AllName;
      }
      else if (ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase))
      {
        _strShowName = MUIStringCleanDiskData.Instance.DesktopName;
      }
      else if (ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase))
      {
        _strShowName = MUIStringCleanDiskData.Instance.DownloadsName;
      }
      else if (ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase))
      {
        _strShowName = MUIStringCleanDiskData.Instance.MylibrariesName;
      }
      else
      {
        _strShowName = TuneupUtility.Instance.DiskNameConvert(ConstantName);
      }
    }

    public string ShowName
    {
      get
      {
        return _strShowName;
      }

      set
      {
        _strShowName = value;
        this.OnPropertyChanged("ShowName");
      }
    }

    public string ConstantName
    {
      get
      {
        return _strConstantName;
      }

      // Only stores the key and raises a notification; ShowName keeps its old text.
      set
      {
        _strConstantName = value;
        this.OnPropertyChanged("ConstantName");
      }
    }
  }

  /// <summary>
  /// Show Disk and Free Size - RemainData.xaml.cs
  /// </summary>
  public class DiskSizeData : System.ComponentModel.INotifyPropertyChanged
  {
    #region
    /// <summary>
    /// Property changed event
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Event change handler
    /// </summary>
    /// <param name="propertyName"></param>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    /// <summary>
    /// Holds the free-space percentage, not the occupied one. OccupySpaceSizePercentage reports 100
    /// minus this value.
    /// </summary>
    private double _dDiskSpaceSizePercentage;
    private long   _lDiskFreeSpace;
    private long   _lDiskTotalSpace;
    private double _dDiskFreeSpaceSizePresent;
    private string _strDiskFreeSpaceUnitPresent;
    private string _strDiskFreeSpaceSmallerPresent;

    /// <summary>
    /// Constructor
    /// </summary>
    public DiskSizeData()
    {
      // Init
      _lDiskFreeSpace                 = 0;
      _lDiskTotalSpace                = 0;
      // Plain new DiskSizeData() binds to this parameterless constructor. C# prefers it over the
      // overload whose parameters all have defaults, so the display strings start empty instead of
      // being derived from a zero size.
      _dDiskSpaceSizePercentage       = 0.0f;

      _dDiskFreeSpaceSizePresent      = 0.0f;
      _strDiskFreeSpaceUnitPresent    = string.Empty;
      _strDiskFreeSpaceSmallerPresent = string.Empty;

      _MultiDriveVisibility           = Visibility.Hidden;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="l_DiskFreeSpace"></param>
    /// <param name="l_DiskTotalSpace"></param>
    public DiskSizeData(long l_DiskFreeSpace = 0, long l_DiskTotalSpace = 0)
    {
      // Stores the raw byte counts, then derives the free percentage and the size display parts
      // from the free space alone.
      _lDiskFreeSpace = l_DiskFreeSpace;
      _lDiskTotalSpace = l_DiskTotalSpace;
      // With zero free space the percentage stays 0, which the getter reports as 100 percent
      // occupied. With nonzero free space and zero total, the double division gives positive
      // infinity, and the getter's above-100 branch turns that into 0.
      if (l_DiskFreeSpace != 0)
      {
        _dDiskSpaceSizePercentage = Convert.ToDouble(_lDiskFreeSpace) / _lDiskTotalSpace * 100;
      }
      else
      {
        _dDiskSpaceSizePercentage = 0.0f;
      }

      // Splits the free byte count into a numeric size, a unit and a smaller-text part, using 2 as
      // the second argument; the FreeSpaceSize setter passes 0 instead.
      SizePresent DiskSizePresent = TuneupUtility.Instance.ConvertSizePresent(l_DiskFreeSpace, 2);

      _dDiskFreeSpaceSizePresent       = DiskSizePresent.Size;
      _strDiskFreeSpaceSmallerPresent  = DiskSizePresent.Smaller;
      _strDiskFreeSpaceUnitPresent     = DiskSizePresent.Unit;
      _MultiDriveVisibility            = Visibility.Hidden;
    }

    /// <summary>
    /// Starts hidden and changes only through the MultiDriveVisible setter, which raises a
    /// notification.
    /// </summary>
    Visibility _MultiDriveVisibility = Visibility.Hidden;
    public Visibility MultiDriveVisible
    {
      get
      {
        return _MultiDriveVisibility;
      }
      set
      {
        _MultiDriveVisibility = value;
        this.OnPropertyChanged("MultiDriveVisible");
      }
    }

    /// <summary>
    /// Occupied space percentage
    /// </summary>
    public double OccupySpaceSizePercentage
    {
      // Clamps the stored free percentage and inverts it. With 40 GB free of 100 GB, 40 is stored
      // and 60 is returned; a stored value above 100 returns 0 and one below 0 returns 100.
      get
      {
        if (_dDiskSpaceSizePercentage > 100)
        {
          return 0;
        }
        else if (_dDiskSpaceSizePercentage < 0)
        {
          return 100;
        }
        else
        {
          return (100 - _dDiskSpaceSizePercentage);
        }
      }

      // Expects the free percentage, despite the property name, because the getter inverts
      // whatever is stored here. The FreeSpaceSize and TotalSpaceSize setters rely on this.
      set
      {
        _dDiskSpaceSizePercentage = value;
        this.OnPropertyChanged("OccupySpaceSizePercentage");
      }
    }

    /// <summary>
    /// Smaller Free space string
    /// </summary>
    public string FreeSpaceSmallerPresent
    {
      get
      {
        return _strDiskFreeSpaceSmallerPresent;
      }

      set
      {
        _strDiskFreeSpaceSmallerPresent = value;
        this.OnPropertyChanged("FreeSpaceSmallerPresent");
      }
    }

    /// <summary>
    /// Free space unit
    /// </summary>
    public string FreeSpaceUnitPresent
    {
      get
      {
        return _strDiskFreeSpaceUnitPresent;
      }

      set
      {
        _strDiskFreeSpaceUnitPresent = value;
        this.OnPropertyChanged("FreeSpaceUnitPresent");
      }
    }

    /// <summary>
    /// Free size double value.
    /// </summary>
    public double FreeSpaceSizePresent
    {
      get
      {
        return _dDiskFreeSpaceSizePresent;
      }
      set
      {
        _dDiskFreeSpaceSizePresent = value;
        this.OnPropertyChanged("FreeSpaceSizePresent");
      }
    }

    /// <summary>
    /// Available free space
    /// </summary>
    public long FreeSpaceSize
    {
      get
      {
        return _lDiskFreeSpace;
      }

      // One assignment raises notifications in this order: OccupySpaceSizePercentage,
      // FreeSpaceSizePresent, FreeSpaceSmallerPresent, FreeSpaceUnitPresent, then FreeSpaceSize.
      set
      {
        _lDiskFreeSpace = value;

        //compute the percentage part
        if (_lDiskTotalSpace != 0)
        {
          // Uses whatever total is currently stored, so when both sizes change, setting
          // TotalSpaceSize first avoids computing against the old total.
          OccupySpaceSizePercentage = Convert.ToDouble(_lDiskFreeSpace) / _lDiskTotalSpace * 100;
        }
        else
        {
          // A zero total stores 0, which reads back as 100 percent occupied.
          OccupySpaceSizePercentage = 0;
        }

        // Set value.
        SizePresent DiskSizePresent        = TuneupUtility.Instance.ConvertSizePresent(_lDiskFreeSpace, 0);
        // The display values come from the free byte count only, so TotalSpaceSize's setter does
        // not need to refresh them.
        this.FreeSpaceSizePresent          = DiskSizePresent.Size;
        this.FreeSpaceSmallerPresent       = DiskSizePresent.Smaller;
        this.FreeSpaceUnitPresent          = DiskSizePresent.Unit;

        this.OnPropertyChanged("FreeSpaceSize");
      }
    }

    /// <summary>
    /// Disk total size
    /// </summary>
    public long TotalSpaceSize
    {
      get
      {
        return _lDiskTotalSpace;
      }

      // Recomputes only the percentage from the stored free space; the free-space display strings
      // are left unchanged.
      set
      {
        _lDiskTotalSpace = value;

        //compute the percentage part
        if (_lDiskTotalSpace != 0)
        {
          OccupySpaceSizePercentage = Convert.ToDouble(_lDiskFreeSpace) / _lDiskTotalSpace * 100;
        }
        else
        {
          OccupySpaceSizePercentage = 0;
        }

        this.OnPropertyChanged("TotalSpaceSize");
      }
    }
  }

  /// <summary>
  /// For View Binding - RemainDisk.xaml
  /// </summary>
  public class CleanDiskData : System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Property changed event
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Event change handler
    /// </summary>
    /// <param name="propertyName"></param>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// file image
    /// </summary>
    private System.Windows.Media.ImageSource _BitImg;
    /// <summary>
    /// File Name.
    /// </summary>
    private string _strFileName;
    /// <summary>
    /// File Size.
    /// </summary>
    private long _lSize;    
    /// <summary>
    /// The numeric part of the size after ConvertSizePresent has split off the unit; _lSize keeps
    /// the raw byte count.
    /// </summary>
    private double _dPresentSize;

    /// <summary>
    /// File Folder path.
    /// </summary>
    private string _strFileFullPath;
    /// <summary>
    /// Last Access Date
    /// </summary>
    private DateTime _LastAccessDate;
    /// <summary>
    /// File Size Unit
    /// </summary>
    private string _strFileSizeUnit;
    /// <summary>
    /// Text form of _dPresentSize, kept in step with it by the Filesize setter.
    /// </summary>
    string _strFileSize = String.Empty;

    /// <summary>
    /// Construct
    /// </summary>
    public CleanDiskData(DateTime date_LastAccess,System.Windows.Media.ImageSource img = null, string str_filename = "", long filesize = 0, string str_filefullpath = "")
    {
        // The constructor assigns fields directly, so no PropertyChanged events fire while the
        // object is being built.
        _strFileName = str_filename;
        _lSize = filesize;
        _strFileFullPath = str_filefullpath;
        _BitImg = img;
        _LastAccessDate = date_LastAccess;

        // Derives the unit and numeric display size from the raw byte count with 2 as the second
        // argument, the same call the PureFileSize setter makes.
        SizePresent DiskSizePresent = TuneupUtility.Instance.ConvertSizePresent(_lSize, 2);
        _strFileSizeUnit = DiskSizePresent.Unit;
        _dPresentSize = DiskSizePresent.Size;

        _strFileSize = DiskSizePresent.Size.ToString();
    }

    /// <summary>
    /// BitmapImage
    /// </summary>
    public System.Windows.Media.ImageSource Bitimg
    {
      get
      {
        return _BitImg;
      }
      set
      {
        _BitImg = value;
        OnPropertyChanged("Bitimg");
      }
    }

    /// <summary>
    /// File Name
    /// </summary>
    public string Filename
    {
      get
      {
        return _strFileName;
      }
      set
      {
        _strFileName = value;
        OnPropertyChanged("Filename");
      }
    }

    public string Filefullpath
    {
      get
      {
        return _strFileFullPath;
      }
      set
      {
        _strFileFullPath = value;
        OnPropertyChanged("Filefullpath");
      }
    }

    /// <summary>
    /// File size unit
    /// </summary>
    public string FileSizeUnit
    {
      get
      {
        return _strFileSizeUnit;
      }
      set
      {
        _strFileSizeUnit = value;
        OnPropertyChanged("FileSizeUnit");
      }
    }

    /// <summary>
    /// Truncates bytes to whole kilobytes, so 1500 bytes gives 1 and anything under 1024 bytes
    /// gives 0. GetInsertLocation compares items only at this granularity.
    /// </summary>
    public long GetFileSize()
    {
      return _lSize / 1024;
    }

    /// <summary>
    /// Original File size
    /// </summary>
    public long PureFileSize
    {
      get
      {
        return _lSize;
      }
      // Assigning a new byte count cascades through the FileSizeUnit and Filesize setters.
      // Filesize also updates FileSizeString, so one assignment raises FileSizeUnit,
      // FileSizeString, Filesize and then PureFileSize.
      set
      {
        _lSize = value;
        SizePresent DiskSizePresent = TuneupUtility.Instance.ConvertSizePresent(_lSize, 2);
        FileSizeUnit = DiskSizePresent.Unit;
        Filesize = DiskSizePresent.Size;
        OnPropertyChanged("PureFileSize");
      }
    }

    public string FileSizeString
    {
      get
      {
        return _strFileSize;
      }

      set
      {
        _strFileSize = value;
        OnPropertyChanged("FileSizeString");
      }
    }

    /// <summary>
    /// File size.
    /// </summary>
    public double Filesize
    {
      get
      {
        return _dPresentSize;
      }
      // Keeps FileSizeString in step by formatting the new value with the current culture's
      // default double format.
      set
      {
        _dPresentSize = value;
        FileSizeString = _dPresentSize.ToString();
        OnPropertyChanged("Filesize");
      }
    }

    /// <summary>
    /// File last use date
    /// </summary>
    public DateTime LastAccessDate
    {
      get
      {
        return _LastAccessDate;
      }
      set
      {
        _LastAccessDate = value;
        OnPropertyChanged("LastAccessDate");
      }
    }
  }

  /// <summary>
  /// Clean Disk Manager
  /// </summary>
  public class CleanDiskManager
  {
    #region DLLImport
    // Clean Recycle Definition
    [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
    private static extern UInt32 SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);

    // obsolute(use GetPrivateProfileStringW API instead.)
    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    /// <summary>
    /// The three overloads differ in marshaling: one takes a StringBuilder buffer, this one takes
    /// an integer section and a byte-array result, and the next binds directly to the
    /// wide-character entry point and records the last Win32 error.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
    private static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);

    [DllImport("kernel32", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);
    #endregion

    /// <summary>
    /// Prefix for every log line written by this class.
    /// </summary>
    private static string NAME = @"[CleanDiskManager] ";
    public CleanDiskManager()
    {
    }

    /// <summary>
    /// Check whether the target is running.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="targetLocation"></param>
    /// <returns></returns>
    public bool CheckIfRunning(string path, string targetLocation)
    {
      // Returns true only when the path lies under targetLocation, by case-insensitive prefix, and
      // FilterDirectory would exclude it with the Desktop, Downloads and library exemptions turned
      // off.
      bool b_ret = false;
      // This is a plain string prefix test, so a target "C:\Data" also matches "C:\Data2\x".
      if (path.StartsWith(targetLocation, StringComparison.CurrentCultureIgnoreCase))
      {
        if (FilterDirectory(path, false) == true)
        {
          b_ret = true;
        }
      }
      return b_ret;
    }

    /// <summary>
    /// Filter the directory while scanning.
    /// </summary>
    /// <param name="str_Path"></param>
    /// <param name="b_agreeMylibrary"></param>
    /// <returns></returns>
    public bool FilterDirectory(string str_Path, bool b_agreeMylibrary = true)
    {
      bool b_ret = false;

      // The hidden-attribute rule runs first and returns immediately, so a hidden folder is
      // excluded even inside Desktop, Downloads or a library.
      DirectoryInfo pInfo = new DirectoryInfo(str_Path);
      // 1. Hidden folder
      b_ret = ((pInfo.Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden);
      string str_Full = pInfo.FullName;
      pInfo = null;
      GC.Collect();

      if (b_ret == true)
      {
        LogDebug.Log.i(NAME + @"[FilterDirectory] Hidden Folder: " + str_Full);
        return b_ret;
      }

      // 2. MyLibrary rule.
      if (b_agreeMylibrary == true)
      {
        // For Desktop.
        if (str_Path.StartsWith(TuneupUtility.Instance.GetDesktopDirectoryPath(), StringComparison.CurrentCultureIgnoreCase) == true)
        {
          return false;
        }
        // For Downloads.
        if (str_Path.StartsWith(TuneupUtility.Instance.GetMyDownloadPath(), StringComparison.CurrentCultureIgnoreCase) == true)
        {
          return false;
        }
        // MyLibrary.
        List<string> pMyMusicPath = TuneupUtility.Instance.GetMyLibraryPathList();
        // Desktop and Downloads match by prefix, but library paths match anywhere in the path. Any
        // of these returns false (keep) before the exclusion tables below are consulted, so they
        // take precedence over them.
        for (int i = 0; i < pMyMusicPath.Count(); i++)
        {
          if (str_Path.IndexOf(pMyMusicPath[i], StringComparison.CurrentCultureIgnoreCase) != -1)
          {
            return false;
          }
        }
      }

      // 3. Filter directory rule // partial match is not allowed!
      for (int i = 0; i < Filter.l_filterDirectory.Length; i++)
      {
        // Exact, case-insensitive, whole-path equality only: "C:\Windows" is excluded, but
        // "C:\Windows\System32" does not match this rule.
        if (str_Path.ToLowerInvariant().Equals(Filter.l_filterDirectory[i].ToLowerInvariant()))
        {
          b_ret = true;
          break;
        }
      }

      // 3.1 Filter directory name rule // partial match is allowed!
      for (int i = 0; i < Filter.l_filterDirectoryName.Length; i++)
      {
        // This rule runs even when the exact-match rule already matched; a match only sets the
        // same flag.
        if (str_Path.IndexOf(Filter.l_filterDirectoryName[i], StringComparison.CurrentCultureIgnoreCase) != -1)
        {
          b_ret = true;
          break;
        }
      }

      // 5. Filter the parent folder of UserProfile
      if (b_ret == false)
      {
        string strFavorites = System.IO.Path.GetDirectoryName(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        if (str_Path.IndexOf(strFavorites, StringComparison.CurrentCultureIgnoreCase) != -1)
        {
          b_ret = true;
        }
      }

      return b_ret;
    }

    /// <summary>
    /// Filter the files
    /// </summary>
    /// <param name="str_extension"></param>
    /// <param name="str_FilePath"></param>
    /// <returns></returns>
    public bool FilterFiles(string str_extension, string str_FilePath)
    {
      // Checks run in order: extension, then boot files on the system drive, then the hidden
      // attribute. The first match returns true, so later checks, including the file-system call,
      // run only when needed.
      bool b_ret = false;
      for (int i = 0; i < Filter.l_filterFileType.Length; i++)
      {
        if (str_extension.Equals(Filter.l_filterFileType[i], StringComparison.CurrentCultureIgnoreCase))
        {
          b_ret = true;
          break;
        }
      }

      if (b_ret == false)
      {
        string str_systemDriveName = TuneupUtility.Instance.GetSystemDriveName();
        for (int i = 0; i < Filter.l_filterFile.Length; i++)
        {
          // The combined path is matched as a substring, so a longer name that begins with a
          // listed file name also counts as a match.
          string str_target = Path.Combine(str_systemDriveName, Filter.l_filterFile[i]);
          if (str_FilePath.IndexOf(str_target, StringComparison.CurrentCultureIgnoreCase) != -1)
          {
            b_ret = true;
            break;
          }
        }
      }

      if (b_ret == false)
      {
        // Only this step touches the file system. File.GetAttributes throws for a path that does
        // not exist, and nothing here catches that exception, so it reaches the caller.
        b_ret = ((File.GetAttributes(str_FilePath) & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden);
        if (b_ret == true)
        {
          LogDebug.Log.i(NAME + @"[FilterFiles] Hidden Files: " + str_FilePath);
        }
      }
      return b_ret;
    }

    /// <summary>
    /// Insert the data to specfied location.
    /// </summary>
    /// <param name="l_data"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public int GetInsertLocation(List<CleanDiskData> l_data, CleanDiskData data)
    {
      // Assumes l_data is already ordered by descending GetFileSize. Returns the index of the
      // first item whose kilobyte size is not larger than the new item's, so equal sizes go in
      // front of existing equals.
      int i_insert = l_data.Count;

      if (l_data.Count == 0)
      {
        i_insert = 0;
      }
      else if (l_data[0].GetFileSize() <= data.GetFileSize())
      {
        // The new item is at least as large as the current largest, so it goes first.
        i_insert = 0;
      }
      else
      {
        bool b_ret = false;
        // Scans for the boundary between larger and not-larger items. For kilobyte sizes [900,
        // 500, 100], a new 500 gives 1, a new 50 finds no boundary and gives 3, and a new 1000 was
        // already placed at 0 above.
        for (int i = 1; i < l_data.Count; i++)
        {
          if (l_data[i - 1].GetFileSize() > data.GetFileSize() && l_data[i].GetFileSize() <= data.GetFileSize())
          {
            i_insert = i;
            b_ret = true;
            break;
          }
        }

        if (b_ret == false)
        {
          // No boundary was found, so every existing item is larger and the new one is appended at
          // the end.
          i_insert = l_data.Count;
        }
      }

      return i_insert;
    }

    /// <summary>
    /// Insert the data to specfied location.
    /// </summary>
    /// <param name="l_data"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public int GetInsertLocation(ObservableCollection<CleanDiskData> l_data, CleanDiskData data)
    {
      // Same rule as the List overload, for a bound ObservableCollection; both must stay identical
      // for the two lists to order items the same way.
      int i_insert = l_data.Count;

      if (l_data.Count == 0)
      {
        i_insert = 0;
      }
      else if (l_data[0].GetFileSize() <= data.GetFileSize())
      {
        i_insert = 0;
      }
      else
      {
        bool b_ret = false;
        for (int i = 1; i < l_data.Count; i++)
        {
          if (l_data[i - 1].GetFileSize() > data.GetFileSize() && l_data[i].GetFileSize() <= data.GetFileSize())
          {
            i_insert = i;
            b_ret = true;
            break;
          }
        }

        if (b_ret == false)
        {
          i_insert = l_data.Count;
        }
      }

      return i_insert;
    }

    /// <summary>
    /// Extract icon data
    /// </summary>
    /// <param name="fullpath"></param>
    /// <returns></returns>
    public Icon ExtraceIcon(string fullpath)
    {
      // Returns null whenever extraction throws, for example for a missing file, and logs a
      // warning instead of rethrowing, so callers must handle a null icon.
      Icon myIcon = null;
      try
      {
        // Icon.ExtractAssociatedIcon returns the icon the shell associates with the file's type.
        myIcon = System.Drawing.Icon.ExtractAssociatedIcon(fullpath);
      }
      catch (Exception ex)
      {
        LogDebug.Log.w(NAME + @"[ExtraceIcon] can't get icon", ex);
        return myIcon;
      }

      return myIcon;
    }

    /// <summary>
    /// Get all drives total free space.
    /// </summary>
    /// <returns></returns>
    public long GetAllDriveTotalFreeSpace()
    {
      // Sums TotalFreeSpace in bytes over fixed drives only. That figure ignores per-user quotas,
      // unlike AvailableFreeSpace.
      long l_ret = 0;
      System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

      foreach (var drive in drives)
      {
        try
        {
          // Each drive has its own try block, so a drive whose query throws is logged and skipped
          // while the rest are still added.
          if (drive.DriveType == System.IO.DriveType.Fixed)
          {
            l_ret = l_ret + drive.TotalFreeSpace;
          }
        }
        catch (Exception ex)
        {
          LogDebug.Log.e(NAME + @"[GetAllDriveTotalFreeSpace] can't get the total free space: " + drive.Name, ex);
        }
      }
      return l_ret;
    }

    /// <summary>
    /// Get all drives total space.
    /// </summary>
    /// <returns></returns>
    public long GetAllDriveTotalSpace()
    {
      // Same per-drive pattern as GetAllDriveTotalFreeSpace, summing capacity in bytes.
      long l_ret = 0;
      System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

      foreach (var drive in drives)
      {
        try
        {
          if (drive.DriveType == System.IO.DriveType.Fixed)
          {
            l_ret = l_ret + drive.TotalSize;
          }
        }
        catch (Exception ex)
        {
          LogDebug.Log.e(NAME + @"[GetAllDriveTotalSpace] can't get the total space: " + drive.Name, ex);
        }
      }
      return l_ret;
    }

    /// <summary>
    /// Used for sorting.
    /// </summary>
    /// <param name="index"></param>
    /// <returns>
    /// </returns>
    public string ConvertHeaderToPropertyName(CleanDiskColumnIndex index)
    {
      // The returned strings must match CleanDiskData's property names exactly, because they are
      // used for sorting. Renaming a property without updating this switch breaks that column's
      // sort.
      string str = string.Empty;
      switch (index)
      {
        case CleanDiskColumnIndex.Name:
          str = "Filename";
          break;
        case CleanDiskColumnIndex.Size:
          // Size sorts on the raw byte count, not on the displayed number, which would order 900
          // KB above 2 MB.
          str = "PureFileSize";
          break;
        case CleanDiskColumnIndex.LastAccess:
          str = "LastAccessDate";
          break;
        // Any other column yields an empty string.
        default:
          break;
      }
      return str;
    }

    /// <summary>
    /// Get the multiple root path.
    /// </summary>
    /// <param name="l_SourcePathList"></param>
    /// <returns></returns>
    public List<string> GetMultiplePathRoot(List<string> l_SourcePathList)
    {
      // Returns each distinct root once, in first-seen order, compared case-insensitively. For
      // ["C:\a", "c:\b", "D:\x"] the result is ["C:\", "D:\"].
      List<string> l_SourceRootList = new List<string>();
      for (int i = 0; i < l_SourcePathList.Count(); i++)
      {
        bool b_duple = false;
        String strPathRoot = Path.GetPathRoot(l_SourcePathList[i]);
        for (int j = 0; j < l_SourceRootList.Count(); j++)
        {
          // Uses a linear scan of the roots found so far, so the cost grows with paths times
          // distinct roots.
          if (strPathRoot.Equals(l_SourceRootList[j], StringComparison.CurrentCultureIgnoreCase))
          {
            b_duple = true;
            break;
          }
        }
        if (b_duple == false)
        {
          l_SourceRootList.Add(strPathRoot);
        }
      }
      return l_SourceRootList;
    }

    /// <summary>
    /// Get disk size from location list
    /// </summary>
    /// <param name="_lScanLocationList"></param>
    /// <param name="FreeSpaceMB"></param>
    /// <param name="TotalSpaceMB"></param>
    public void GetDiskSizefromLocationList(ObservableCollection<ScanLocationListStructure> _lScanLocationList, ref long FreeSpaceMB, ref long TotalSpaceMB)
    {
      // Both outputs are reset first and then accumulate byte counts straight from DriveInfo,
      // whatever the parameter names suggest.
      FreeSpaceMB = 0;
      TotalSpaceMB = 0;
      // The drive list is read once, before the try block, and reused for every location.
      System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

      try
      {
        for (int i = 0; i < _lScanLocationList.Count; i++)
        {
          // The four special locations are skipped, so only entries naming a drive contribute. A
          // list holding only special names leaves both totals at 0.
          if (!(_lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetAllName(), StringComparison.CurrentCultureIgnoreCase)
                || _lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetDesktopName(), StringComparison.CurrentCultureIgnoreCase)
                || _lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetDowloadName(), StringComparison.CurrentCultureIgnoreCase)
                || _lScanLocationList[i].ConstantName.Equals(TuneupUtility.Instance.GetLibraryName(), StringComparison.CurrentCultureIgnoreCase)
              ))
          {
            foreach (var drive in drives)
            {
              // A location counts only when it equals a fixed drive's Name, such as "C:\",
              // ignoring case. The inner break stops after the first match, but the same drive
              // listed twice is added twice.
              if (!(drive.DriveType == System.IO.DriveType.Fixed && _lScanLocationList[i].ConstantName.Equals(drive.Name, StringComparison.CurrentCultureIgnoreCase)))
                continue;
              FreeSpaceMB = FreeSpaceMB + drive.TotalFreeSpace;
              TotalSpaceMB = TotalSpaceMB + drive.TotalSize;
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // One try block covers the whole loop, so an exception from any drive stops the summing
        // and leaves whatever was accumulated up to that point in the outputs.
        LogDebug.Log.e(NAME + @"[GetDiskSizefromLocationList] Can't calculate the free sapce and total space of the disk.", ex);
      }
    }

    /// <summary>
    /// Get file size presentation
    /// </summary>
    /// <param name="ByteSize"></param>
    /// <returns></returns>
    public string GetFileSizeLevel(long ByteSize)
    {
      string sFilterSize = "";
      // Integer division to kilobytes, to match the units of the Filter thresholds.
      long KiloByte = ByteSize / 1024;

      // Tested from the largest threshold down, so each size gets the highest label it reaches.
      // For example, 3 GB is 3145728 KB, which fails the 10 GB and 5 GB tests, passes 1048576, and
      // gives "1 GB".
      if (KiloByte >= Filter.i_fileSize10G)
      {
        sFilterSize = "10 GB";
      }
      else if (KiloByte >= Filter.i_fileSize5G)
      {
        sFilterSize = "5 GB";
      }
      else if (KiloByte >= Filter.i_fileSize1G)
      {
        sFilterSize = "1 GB";
      }
      else if (KiloByte >= Filter.i_fileSize500M)
      {
        sFilterSize = "500 MB";
      }
      else if (KiloByte >= Filter.i_fileSize100M)
      {
        sFilterSize = "100 MB";
      }
      else
      {
        // Anything under 102400 KB, including zero or a negative input, falls through to this
        // label.
        sFilterSize = "< 100 MB";
      }
      return sFilterSize;
    }
  }
}
