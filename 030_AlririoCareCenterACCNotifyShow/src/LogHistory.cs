/*
 * Records a notification in one of two ways: In sends its fields over a named pipe, while
 * hardwareIn appends them as an element to an XML history file. After either one, both reset
 * uinotify to 0 and flip the change value under the current user's CareCenter registry key, so
 * change alternates between 0 and 1 from call to call. The private constructor leaves the class
 * usable only through its static methods.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Xml;
using ACCPipes;
using System.IO;

namespace Alririo.CareCenter.ACCNotifyShow
{
    public class LogHistory
    {
        public enum iconImg
        {
            None,
            StartupApp,
            JunkFile,
            DiskDefrag
        }
        private LogHistory(){} 

        public static void In(string title, string descript, string plugin, bool canclick, iconImg icon = iconImg.None)
        {
            var tData = new TransferData();
            tData.Command = Commands.UpdateNotificationStatus;

            PipeClient pc = new PipeClient();
            // The arguments go as a list in fixed order: title, description, plugin, icon name
            // (e.g. "JunkFile"), then the click flag as "True" or "False".
            List<object> argList = new List<object>();

            argList.Add(title);
            argList.Add(descript);
            argList.Add(plugin);
            argList.Add(icon.ToString());
            argList.Add(canclick.ToString());

            tData.argList = argList;

            pc.SendMsg(PipeDef._ACCPipeName, tData, 10000);

            // The true argument opens the key writable; if the key is missing, CreateSubKey makes
            // it and also opens it for writing.
            RegistryKey noti = Registry.CurrentUser.OpenSubKey(@"Software\OEM\CareCenter\Notification", true);
            if (noti == null)
                noti = Registry.CurrentUser.CreateSubKey(@"Software\OEM\CareCenter\Notification");
            lock (noti)
            {
                noti.SetValue("uinotify", 0);
                
                // A missing change becomes 0, 0 becomes 1, and any other value becomes 0, so two
                // calls starting from 0 give 1 and then 0.
                var chVal = noti.GetValue("change");
                if (chVal == null)
                    noti.SetValue("change", 0);
                else if ((int)chVal == 0)
                    noti.SetValue("change", 1);
                else
                    noti.SetValue("change", 0);
                // Releases the key handle; each call opens the key again.
                noti.Close();
            }
        }

        public static void hardwareIn(string title, string descript, string hardwarechange, string plugin, bool canclick, iconImg icon =  iconImg.None)
        {
            // Of the two methods only this one writes the history file, and it sends nothing over
            // the pipe.
            string filePathName = @"C:\ProgramData\Alririo\CareCenter\Notification\notif_history.xml";
            string path = @"C:\ProgramData\Alririo\CareCenter\Notification\";

            XmlDocument XmlDoc = new XmlDocument();
            lock (XmlDoc)
            {
                if (File.Exists(filePathName))
                {
                    // An existing file must hold Notification/History; the new List element goes
                    // after earlier ones, so entries stay in call order.
                    XmlDoc.Load(filePathName);
                    XmlNode root = XmlDoc.SelectSingleNode("Notification/History");
                    XmlElement node_list = XmlDoc.CreateElement("List");
                    node_list.SetAttribute("Title", title);
                    node_list.SetAttribute("Description", descript);
                    node_list.SetAttribute("HardwareDescription", hardwarechange);
                    node_list.SetAttribute("Plugin", plugin);
                    node_list.SetAttribute("Icon", icon.ToString());
                    node_list.SetAttribute("CanClick", canclick.ToString());
                    // Local time; in a custom format "/" becomes the current culture's date
                    // separator, so the text can differ between machines.
                    node_list.SetAttribute("Time", System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    root.AppendChild(node_list);
                    XmlDoc.Save(filePathName);
                }
                else
                {
                    // Creates every missing folder in the path and does nothing if it already
                    // exists.
                    Directory.CreateDirectory(path);

                    // Builds the layout the load branch selects: a Notification root, a History
                    // child, then the first List entry.
                    XmlElement rootnode = XmlDoc.CreateElement("Notification");
                    XmlDoc.AppendChild(rootnode);

                    XmlElement data_list = XmlDoc.CreateElement("History");
                    rootnode.AppendChild(data_list);

                    XmlElement node_list = XmlDoc.CreateElement("List");
                    node_list.SetAttribute("Title", title);
                    node_list.SetAttribute("Description", descript);
                    node_list.SetAttribute("HardwareDescription", hardwarechange);
                    node_list.SetAttribute("Plugin", plugin);
                    node_list.SetAttribute("Icon", icon.ToString());
                    node_list.SetAttribute("CanClick", canclick.ToString());
                    node_list.SetAttribute("Time", System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    data_list.AppendChild(node_list);
                    XmlDoc.Save(filePathName);
                }
            }

            RegistryKey noti = Registry.CurrentUser.OpenSubKey(@"Software\OEM\CareCenter\Notification", true);
            if (noti == null)
                noti = Registry.CurrentUser.CreateSubKey(@"Software\OEM\CareCenter\Notification");
            lock (noti)
            {
                // The same reset and toggle as in In, done after the XML file is saved.
                noti.SetValue("uinotify", 0);

                var chVal = noti.GetValue("change");
                if (chVal == null)
                    noti.SetValue("change", 0);
                else if ((int)chVal == 0)
                    noti.SetValue("change", 1);
                else
                    noti.SetValue("change", 0);
                noti.Close();
            }
        }
    }
}
