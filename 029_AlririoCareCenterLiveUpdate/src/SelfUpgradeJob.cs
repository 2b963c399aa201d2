/*
 * Decides whether a self-upgrade package in UpdaterEnvironment.SelfUpgradeDirPath should run, and
 * runs it. The constructor reads a pattern string, a file list and a version number from that
 * directory's fpex.xml and fixes the batch file path. IsNeedSelfUpgrade compares the stored
 * version with the running one, and StartInstall passes all three values to Launcher. A missing or
 * malformed fpex.xml yields empty or zero values rather than an exception.
 */
namespace Alririo.CareCenter.LiveUpdate
{
    #region Using Directives
    using System;
    using System.IO;

    using System.Windows;
    using System.Collections.Generic;
    using System.Xml;
    #endregion

    internal class SelfUpgradeJob
    {
        private string cypher = string.Empty;
        private string[] includedFiles;
        private string executablePath = string.Empty;
        /// <summary>
        /// Stays 0 when fpex.xml is missing or its version cannot be parsed, so IsNeedSelfUpgrade
        /// then returns false.
        /// </summary>
        private uint selfupgradeversion;

        /// <summary>
        /// Requires fpex.xml to still exist at call time, not only when the constructor ran.
        /// </summary>
        internal bool IsNeedSelfUpgrade()
        {
            LogDebug.Log.t("LiveUpdater.SelfUpgradeJob::IsNeedSelfUpgrade()");
            Launcher envLaunch = new Launcher();

            if (false == (File.Exists(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"))))
            {
                return false;
            }
     
            // Only a strictly greater version counts. For example, 20105 against a running 20105
            // returns false.
            if (this.selfupgradeversion > UpdaterEnvironment.DwordVersion)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This is constructor
        /// </summary>
        internal SelfUpgradeJob()
        {
            LogDebug.Log.t("LiveUpdater.SelfUpgradeJob::SelfUpgradeJob()");
            // Each of these readers loads fpex.xml on its own and logs and swallows its own
            // failure, so one bad section does not stop the others.
            this.cypher = this.GetSelfUpgradeCypher();
            this.includedFiles = this.GetSelfUpgradeIncludedFiles();
            this.executablePath = this.GetSelfUpgradeExecutablePath();
            this.selfupgradeversion = this.GetSelfUpgradeVersion();
        }


        /// <summary>
        /// Runs the upgrade batch with the listed files and pattern. Returns true only on INVOKESUCCEEDED.
        /// </summary>
        public bool StartInstall()
        {
            LogDebug.Log.t("LiveUpdater.SelfUpgradeJob::StartInstall()");
            Launcher envLaunch = new Launcher();
      
            // Every result code other than INVOKESUCCEEDED, including failures that Launcher
            // itself reports, maps to false.
            if (envLaunch.Launch(this.executablePath, this.includedFiles, this.cypher,true) != LaunchCompletedEventArgs.LaunchErrorCode.INVOKESUCCEEDED)
            {
                return false;
            }
            return true;
        }

        private string[] GetSelfUpgradeIncludedFiles()
        {
            LogDebug.Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeIncludedFiles()");
            List<string> retlist = new List<string>();
            try
            { 
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));
                XmlNodeList nodes = doc.SelectNodes("/FixpackExtension/Validation/Files/File");
                foreach (XmlNode node in nodes)
                {
                    // Each listed name is resolved against the self-upgrade directory.
                    // Path.Combine returns an absolute name unchanged.
                    retlist.Add(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, node.InnerText));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeIncludedFiles()", ex);
            }

            return retlist.ToArray();
        }

        private string GetSelfUpgradeCypher()
        {
            LogDebug.Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeCypher()");
            string retValue = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));
                // A missing Pattern node makes InnerText throw on null; the catch leaves the
                // pattern empty.
                retValue = doc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeCypher()", ex);
            }
            return retValue;
        }

        private uint GetSelfUpgradeVersion()
        {
            LogDebug.Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeVersion()");
            uint retuint = 0;
            try
            {
                string retString = string.Empty;

                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));
                retString = doc.SelectSingleNode("/FixpackExtension/SelfUpgrade/VERSION").InnerText;
                // Trim allows surrounding whitespace, so " 20105 " parses to 20105. Negative,
                // non-numeric or overflowing text throws and leaves 0.
                retuint = uint.Parse(retString.Trim());
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeVersion()", ex);
            }
            return retuint;
        }

        private string GetSelfUpgradeExecutablePath()
        {
            LogDebug.Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeExecutablePath()");
            return Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "FpInstall.bat");
        }

    }
}
