/*
 * Gathers into one argument for GetLAndParseXMLHandler what fetching and parsing the update XML
 * produced: the notify, download and install events plus the parsed package and command objects.
 */
using System;

using Alririo.CareCenter.LiveUpdate.UpdateAPI;
using Alririo.CareCenter.LiveUpdate.BITShelper.Events;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void GetLAndParseXMLHandler(GetAndParseXMLEventArgs e);

    public class GetAndParseXMLEventArgs : EventArgs
    {
        /// <summary>
        /// Every property stays null until the producer assigns it.
        /// </summary>
        public GetAndParseXMLEventArgs(){}

        public NotifyEvent NotifyEvent { get; set; }

        public DownloadEvent DownloadEvnet { get; set; }

        public InstallEvent InstallEvent { get; set; }

        public GoldenKeyPackagesObjectArry GoldenKeyPackagesObjects { get; set; }

        public CommandObject CommandObject { get; set; }

        public LaunchPackagesObject LaunchPackageObject { get; set; }

        public PostCommandPackagesObject PostCommandPackageObject { get; set; }
    }
}
