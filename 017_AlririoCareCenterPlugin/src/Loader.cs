/*
 * Finds plugin DLLs in a folder beside the executing assembly, puts DLLs named by the priority
 * list first, then loads each assembly and instantiates its exported classes that derive directly
 * from ACCPlugin. The returned list follows that load order, and the model type is set on every
 * plugin only after all are created.
 */
using LogDebug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.Plugin
{
    public class Loader
    {
        private static string LOADER = "[Loader] ";
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner one stops two threads that both passed the first test from each creating a
        /// Loader.
        /// </summary>
        public static Loader Instance
        {
            get
            {
                if (_pLoader == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pLoader == null)
                        {
                            _pLoader = new Loader();
                        }
                    }
                }
                return _pLoader;
            }
        }

        private static Loader _pLoader = null;
        private static object _pInstanceLock = new object();

        /// <summary>
        /// Priority order of plugin DLLs; each entry is matched as a substring of the file name,
        /// not as an exact name.
        /// </summary>
        private string[] _strPlugLoadSequence = new string[]
        {
            PluginType.MySystem.ToString(),
            PluginType.Support.ToString(),
            PluginType.Update.ToString(),
            PluginType.ControlPanel.ToString(),
            PluginType.SoftwareAssembler.ToString(),
            PluginType.AOM_Agent.ToString(),
            PluginType.TuneUp.ToString(),
            PluginType.CheckUp.ToString()
         };

        public List<ACCPlugin> LoadPlugins(string folder, ModelType modelType, bool is_S_mode)
        {
            DateTime dtStart = DateTime.Now;
            List<ACCPlugin> result = new List<ACCPlugin>();
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // folder is relative to the directory of this assembly and is joined with a backslash.
            path = path + "\\" + folder;
            List<string> items = Directory.GetFiles(path, "*.dll").ToList<string>();
            List<String> eitems = new List<string>();

            // For each entry, the first remaining DLL whose name contains it is moved to eitems
            // and the scan stops, so each entry claims at most one DLL. Example: with
            // Tool_Update.dll listed before Tool_MySystem.dll, MySystem matches in the first pass
            // and Update in the third, giving MySystem then Update.
            foreach (string strPlugLoadSequence in _strPlugLoadSequence)
            {
                for (int i = 0; i < items.Count; i++)
                {

                    string name = Path.GetFileName(items[i]);
                    LogDebug.Log.i("[File]  " + name);

                    if(is_S_mode)
                    {

                        // In S mode this DLL is dropped from the candidates whenever a scan
                        // reaches it; i is decremented because the removal shifts the next path
                        // into slot i.
                        if(name == "QuateLin_AOMAgent.dll")
                        {
                            LogDebug.Log.i("is S_mode [File]  " + items[i]);
                            items.Remove(items[i]);
                            i--;
                            continue;
                        }
                    }

                    if (name.IndexOf(strPlugLoadSequence) != -1)
                    {
                        LogDebug.Log.i("dllPath " + items[i]);

                        eitems.Add(items[i]);
                        items.Remove(items[i]);
                        break;
                    }
                }
            }

            // DLLs that match no sequence entry keep their Directory.GetFiles order after the
            // prioritized ones.
            for (int i = 0; i < items.Count; i++)
            {
                eitems.Add(items[i]);
            }

            for (int i = 0; i < eitems.Count; i++)
            {
                var tmp = DateTime.Now;
                LogDebug.Log.i("[LoadPlugins]  " + eitems[i]);

                Assembly ass = null;
                try
                {
                    ass = Assembly.LoadFrom(eitems[i]);
                    Log.t(LOADER + "Now loading dll file: " + eitems[i]);
                }
                catch (BadImageFormatException e)
                {
                    Log.e(LOADER + "Exception on loading: " + eitems[i], e);
                    // A DLL that is not a valid assembly or cannot be loaded is logged and then
                    // aborts the whole call, so no plugins are returned.
                    throw e;
                }
                catch (FileLoadException e)
                {
                    Log.e(LOADER + "Exception on loading: " + eitems[i], e);
                    throw e;
                }

                Type[] exportedTypes = ass.GetExportedTypes();
                for (int j = 0; j < exportedTypes.Length; j++)
                {
                    string baseName = "Alririo.CareCenter.Plugin.ACCPlugin";
                    // Only the direct base type is compared by full name, so a class deriving from
                    // another ACCPlugin subclass is skipped; each match needs a public
                    // parameterless constructor for Activator.
                    if ((exportedTypes[j].BaseType != null) && (exportedTypes[j].BaseType.ToString() == baseName))
                    {
                        object obj = Activator.CreateInstance(exportedTypes[j], new object[0]);
                        ACCPlugin item = (ACCPlugin)obj;
                        result.Add(item);
                    }
                }
                var endload = DateTime.Now;
                var period = endload.Subtract(tmp);
                LogDebug.Log.i("[LoadPlugins]  " + eitems[i] + " " + period.ToString() + " End");
            }
            DateTime dtEnd = DateTime.Now;
            TimeSpan du = dtEnd.Subtract(dtStart);
            Log.d(LOADER + "[#####] LoadPlugins(): Start time = " + dtStart.ToString("HH:mm:ss.ffffff"));
            Log.d(LOADER + "[#####] LoadPlugins(): End time   = " + dtEnd.ToString("HH:mm:ss.ffffff"));
            Log.d(LOADER + "[#####] LoadPlugins(): Duration ---------------------------------- = " + du.ToString());
            foreach (ACCPlugin item2 in result)
            {
                item2.bModelType = modelType;
            }
            return result;
        }
    }
}
