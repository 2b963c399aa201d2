using System;
using System.Collections.Generic;
using System.IO;
using LogDebug;
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// The apps's destination should be in those folders, we can choice system folder to do filter.
    /// Because Windows application will be in other type.
    /// </summary>
    public class FilterStartupPerf
    {
        /// Cached the only instance for this singleton
        private static FilterStartupPerf _pFilterStartupPerf = null;

        // lock the class
        private static object _pInstanceLock = new object();

        /// <summary>
        /// Double-checked creation, as in the other singletons; the list is built once, inside the
        /// constructor.
        /// </summary>
        public static FilterStartupPerf Instance
        {
            get
            {
                // Check only one instance at first
                if (_pFilterStartupPerf == null)
                {
                    // lock for ensure only one instance
                    lock (_pInstanceLock)
                    {
                        if (_pFilterStartupPerf == null)
                        {
                            _pFilterStartupPerf = new FilterStartupPerf();
                        }
                    }
                }
                return _pFilterStartupPerf;
            }
        }

        private string NAME = "[FilterStartupPerf] ";
        private List<string> l_filterDirectory;
        /// <summary>
        /// The constructor is public, so each new instance builds its own list independent of
        /// Instance.
        /// </summary>
        public FilterStartupPerf()
        {
            // Init the private instance
            if (l_filterDirectory == null)
            {
                l_filterDirectory = new List<string>();
            }

            // init the filter folders
            InitializeFilterDirectory();
        }

        /// <summary>
        /// Get the filter directory list.
        /// </summary>
        /// <returns></returns>
        public List<string> GetFilterDirectoryList()
        {
            // Returns the live list, not a copy, so a caller's change is seen by every user of the
            // singleton.
            return l_filterDirectory;
        }

        /// <summary>
        /// Init the filter Directory, the applications in those folders will be filtered.
        /// </summary>
        public void InitializeFilterDirectory()
        {
            // Appends without clearing, so a second call adds every folder again.
            if (l_filterDirectory != null)
            {
                // An exception stops the remaining entries; folders added before it stay in the
                // list.
                try
                {
                    //1. IgnoreFolders: All programs in Drivers-Folder, Alririo-Folder are filter.
                    //1.1 Drivers
                    var DriversFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    // GetFolderPath returns an empty string when the folder is unavailable, and
                    // this keeps that empty entry out of the list.
                    if (DriversFolder != string.Empty)
                    {
                        l_filterDirectory.Add(DriversFolder);
                    }

                    //1.2  Alririo
                    string ProgramFilesAlririoFolder32 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Alririo");
                    if (ProgramFilesAlririoFolder32 != string.Empty)
                    {
                        l_filterDirectory.Add(ProgramFilesAlririoFolder32);
                    }

                    //1.3  Alririo (64 bit)
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Added only on a 64-bit OS.
                        string ProgramFilesAlririoFolder64 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Alririo");
                        if (ProgramFilesAlririoFolder64 != string.Empty)
                        {
                            l_filterDirectory.Add(ProgramFilesAlririoFolder64);
                        }
                    }

                    //1.4  OEM
                    string OEMFolder = Path.Combine(TuneupUtility.Instance.GetSystemDriveName(), @"OEM");
                    if (OEMFolder != string.Empty)
                    {
                        l_filterDirectory.Add(OEMFolder);
                    }

                }
                catch (Exception ex)
                {
                    Log.e(NAME + "[InitializeFilterDirectory] can't create filter list.", ex);
                }
            }
        }

    }  // public class FilterStartupPerf
}  // namespace Alririo.CareCenter.ACCTuneUpPlg
