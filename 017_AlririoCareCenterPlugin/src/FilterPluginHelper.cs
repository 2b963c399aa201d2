/*
 * Works out whether plugins are shown: the constructor turns on checking only when a
 * display-condition XML file exists under the 32-bit Program Files folder, and Check returns true
 * either way as written.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LogDebug;
using static System.Environment;

namespace Alririo.CareCenter.Plugin
{
    class FilterPluginHelper
    {
        bool _needCheck = false;

        string _brand;
        string _model;
        string _country;
        string _platform;
        string ProgramFilesx86()
        {
            // A 64-bit process, or a 32-bit process under WOW64 (PROCESSOR_ARCHITEW6432 set), must
            // read ProgramFiles(x86) to reach the 32-bit folder.
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return GetEnvironmentVariable("ProgramFiles");
        }

        public FilterPluginHelper()
        {
            string ccPath = Path.Combine(ProgramFilesx86(), @"Alririo\ControlCenter\PluginsDisplayCondition.xml");
            if (File.Exists(ccPath))
            {
                _needCheck = true;
            }
        }

        public bool Check(string pluginName)
        {
            if (!_needCheck) return true;

            bool show = true;

            return show;
        }
    }
}
