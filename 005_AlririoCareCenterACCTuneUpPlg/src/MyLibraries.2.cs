/*
 * Holds display names for library categories (desktop, downloads, documents, music, pictures,
 * videos, a libraries heading and an All entry) and the resolved paths of the current user's
 * documents, music, pictures and videos folders. The constructor sets English default names, which
 * callers may replace through the setters, and then resolves the paths once. TuneupUtility reads
 * both the names and the path lists through its own getters and GetMyLibraryPathList.
 */
using System;
using System.Collections.Generic;
using LogDebug;
using System.Web;
using ACCADSManager;
using System.Runtime.Serialization.Json;
using System.Windows;
using MonitorDataHelper;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class MyLibraries
    {
        // Name.
        private string NAME = "[MyLibraries] ";
        // Document directory.
        private string _strMyDocument;
        // Music directory.
        private string _strMyMusic;
        // Video directory.
        private string _strMyVideo;
        // Pictures directory.
        private string _strMyPictures;
        // Desktop directory.
        private string _strDesktop;
        // Download directory.
        private string _strDownload;
        // Library directory.
        private string _strMyLibraries;
        // All directory.
        private string _strAll;

        // Document path.
        private List<string> _lstrDocumentPath = new List<string>();
        // Music path.
        private List<string> _lstrMusicPath = new List<string>();
        // Pictures path.
        private List<string> _lstrPicturesPath = new List<string>();
        // Video path.
        private List<string> _lstrVideosPath = new List<string>();
        

        /// <summary>
        /// The names set here are defaults only. Nothing in this class refills the path lists after
        /// this call, so a folder that moves later keeps its old path for the life of the object.
        /// </summary>
        public MyLibraries()
        {
            _strDesktop = "Desktop";
            _strDownload = "Downloads";
            _strMyDocument = "Documents";
            _strMyMusic = "Music";
            _strMyPictures = "Pictures";
            _strMyVideo = "Videos";
            _strMyLibraries = "My libraries";
            _strAll = "All";

            //取得User目錄下的資料夾資訊
            InitialLibraryPathList();
        }

        /// <summary>
        /// Each folder is looked up in its own try block, so a failure on one still lets the others
        /// be added. A path is added only when Environment.GetFolderPath returns a non-empty
        /// string; it returns an empty string when the folder does not exist. As a result, each
        /// list holds zero or one entry.
        /// </summary>
        private void InitialLibraryPathList()
        {
            // 取得 document 路徑.
            try
            {
                String myDocPath = String.Empty;
                // SpecialFolder.Personal resolves to the user's Documents folder.
                myDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                
                if (!myDocPath.Equals(String.Empty))
                {
                    _lstrDocumentPath.Add(myDocPath);
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get documents library path fail.", ex);
            }

            // 取得 Music 路徑.
            try
            {
                String myMusicPath = String.Empty;
                myMusicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);

                if (!myMusicPath.Equals(String.Empty))
                {
                    _lstrMusicPath.Add(myMusicPath);
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get Music library path fail.", ex);
            }

            // 取得 Picture 路徑.
            try
            {
                String myPicPath = String.Empty;
                myPicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

                if (!myPicPath.Equals(String.Empty))
                {
                    _lstrPicturesPath.Add(myPicPath);
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get Pictures library path fail.", ex);
            }

            // 取得 Video 路徑.
            try
            {
                String myVideoPath = String.Empty;
                myVideoPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

                if (!myVideoPath.Equals(String.Empty))
                {
                    _lstrVideosPath.Add(myVideoPath);
                }
            }
            catch (Exception ex)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get video library path fail.", ex);
            }
        }

        /// <summary>
        /// The name properties are plain get/set pairs over the strings assigned in the
        /// constructor.
        /// </summary>
        public string All
        {
            get { return _strAll; }
            set { _strAll = value; }
        }

        public string Libraries
        {
            get { return _strMyLibraries; }
            set { _strMyLibraries = value; }
        }

        public string Desktop
        {
            get { return _strDesktop; }
            set { _strDesktop = value; }
        }

        public string Download
        {
            get { return _strDownload; }
            set { _strDownload = value; }
        }

        public string MyDocument
        {
            get { return _strMyDocument; }
            set { _strMyDocument = value; }
        }

        public string MyMusic
        {
            get { return _strMyMusic; }
            set { _strMyMusic = value; }
        }

        public string MyPictures
        {
            get { return _strMyPictures; }
            set { _strMyPictures = value; }
        }

        public string MyVideo
        {
            get { return _strMyVideo; }
            set { _strMyVideo = value; }
        }

        /// <summary>
        /// These getters return the class's own List objects, so additions or removals made by one
        /// caller change what later callers and TuneupUtility.GetMyLibraryPathList see.
        /// </summary>
        public List<string> MyDocumentsPathList
        {
            get { return _lstrDocumentPath; }
        }

        public List<string> MyMusicsPathList
        {
            get { return _lstrMusicPath; }
        }

        public List<string> MyPicturesPathList
        {
            get { return _lstrPicturesPath; }
        }

        public List<string> MyVideosPathList
        {
            get { return _lstrVideosPath; }
        }
    }
}
