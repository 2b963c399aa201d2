/*
 * Finds plugins by loading every DLL in a folder next to this assembly and creating one instance
 * of each public type that derives directly from IMPlugin. A missing folder gives an empty list. A
 * load failure on any DLL ends the whole call with that exception.
 */
using LogDebug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace MonitorControlLib
{
    public class Loader
    {
        public static List<IMPlugin> LoadPlugins(string folder)
        {
            System.DateTime t = System.DateTime.Now;

            List<IMPlugin> result = new List<IMPlugin>();

            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            path = path + @"\" + folder;

            Log.i("[Loader] LoadPlugins path : " + path);
            if (!Directory.Exists(path)){
                return result;
            }
            // Files come back in whatever order the file system lists them, and the result keeps
            // that order.
            List<String> dllFileNames = Directory.GetFiles(path, "*.dll").ToList();
            
            for (int i = 0; i < dllFileNames.Count; i++)
            {
                System.DateTime oneStart = System.DateTime.Now;
                Assembly assembly = null;
                try
                {
                    assembly = Assembly.LoadFrom(dllFileNames[i]);
                }
                catch (BadImageFormatException ex)
                {
                    throw ex;
                }
                catch (FileLoadException ee)
                {
                    throw ee;
                }
                Type[] types = assembly.GetExportedTypes();
                for (int index = 0; index < types.Length; index++)
                {
                    // Only the direct base type is matched, by full name, so a class that derives
                    // from an IMPlugin subclass is skipped. Each matching type needs a public
                    // parameterless constructor for Activator.CreateInstance.
                    if (types[index].BaseType != null && types[index].BaseType.ToString() == "MonitorControlLib.IMPlugin")
                    {
                        object instance = Activator.CreateInstance(types[index]);
                        IMPlugin plugin = (IMPlugin)instance;
                        result.Add(plugin);
                    }
                }


                System.TimeSpan cost=System.DateTime.Now-oneStart;
            }

            System.DateTime t1 = System.DateTime.Now;
            System.TimeSpan cost1 = t1 - t;
            return result;
        }
    }
}
