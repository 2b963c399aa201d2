/*
 * Holds the display names for the library folders and, fixed when the object is built, the user's
 * Documents, Music, Pictures and Videos paths read from Environment special folders. The names
 * default to English text that callers can replace through the properties. TuneupUtility owns one
 * instance, reads and sets the names through its Get/Set pairs, and merges the four path lists in
 * GetMyLibraryPathList.
 */
using System;
using System.Collections.Generic;
using LogDebug;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class MyLibraries
    {
        string _strMyDocument;
        string _strMyMusic;
        string _strMyVideo;
        string _strMyPictures;
        string _strDesktop;
        string _strDownload;
        string _strMyLibraries;
        string _strAll;
        private string NAME = "[MyLibraries] ";
        /// <summary>
        /// Each list holds at most one path, added by the constructor. The list properties below
        /// return these same List objects, so any change a caller makes is kept by this instance.
        /// </summary>
        List<string> _lstrDocumentPath = new List<string>();
        List<string> _lstrMusicPath = new List<string>();
        List<string> _lstrPicturesPath = new List<string>();
        List<string> _lstrVideosPath = new List<string>();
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
            // Runs last, after the names are set, so that the path lists are already filled when
            // the constructor returns.
            InitialLibraryPathList();
        }
        /// <summary>
        /// Each folder is read in its own try block, so one failure doesn't skip the others. An
        /// empty result, which GetFolderPath gives when the folder isn't defined, adds nothing to
        /// that list.
        /// </summary>
        private void InitialLibraryPathList()
        {
            try
            {
                String myDocumentString = String.Empty;
                // SpecialFolder.Personal is the user's Documents folder.
                myDocumentString = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (!myDocumentString.Equals(String.Empty))
                {
                    _lstrDocumentPath.Add(myDocumentString);
                }

            }
            catch (Exception e)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get documents library path fail.", e);
            }
            try
            {
                String myMusicString = String.Empty;
                myMusicString = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                if (!myMusicString.Equals(String.Empty))
                {
                    _lstrMusicPath.Add(myMusicString);
                }
            }
            catch (Exception e)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get Music library path fail.", e);
            }
            try
            {
                String myPicturesString = String.Empty;
                myPicturesString = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                if (!myPicturesString.Equals(String.Empty))
                {
                    _lstrPicturesPath.Add(myPicturesString);
                }
            }
            catch (Exception e)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get Pictures library path fail.", e);
            }
            try
            {
                String myVideosStirng = String.Empty;
                myVideosStirng = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                if (!myVideosStirng.Equals(String.Empty))
                {
                    _lstrVideosPath.Add(myVideosStirng);
                }
            }
            catch (Exception e)
            {
                Log.e(NAME + "[GetMyLibraryPathList] get video library path fail.", e);
            }
        }

        /// <summary>
        /// Setting a name changes only the display text; the path lists keep the values read at
        /// construction.
        /// </summary>
        public string All
        {
            get { return _strAll; }
            set { _strAll = value; }
        }
        public String Libraries
        {
            get { return _strMyLibraries; }
            set { _strMyLibraries = value; }
        }

        public String Desktop
        {
            get { return _strDesktop; }
            set { _strDesktop = value; }
        }
        public String Download
        {
            get { return _strDownload; }
            set { _strDownload = value; }
        }
        public String MyDocument
        {
            get { return _strMyDocument; }
            set { _strMyDocument = value; }
        }
        public String MyMusic
        {
            get { return _strMyMusic; }
            set { _strMyMusic = value; }
        }
        public String MyPictures
        {
            get { return _strMyPictures; }
            set { _strMyPictures = value; }
        }
        public String MyVideo
        {
            get { return _strMyVideo; }
            set { _strMyVideo = value; }
        }

        /// <summary>
        /// No setter is provided, but the returned list itself can still be changed by callers.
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
