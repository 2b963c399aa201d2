/*
 * GetConfig appends to the caller's list instead of replacing it, and reports a missing setting or
 * any logged exception by returning false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Lists kept in the program's .config appSettings, one key per Config_Type, items separated
    /// by ';' or ','.
    /// </summary>
    public class Config
    {
        public enum Config_Type
        {
            NetworkList
        }

        public static bool GetConfig(Config_Type type, ref List<string> values)
        {
            try
            {
                string setting = ConfigurationManager.AppSettings[type.ToString()];
                if (string.IsNullOrEmpty(setting))
                    return false;
                // For example "a; b,,c" yields a, b and c; empty pieces are dropped by the split
                // and blank ones by the trim check.
                foreach (string item in setting.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (item.Trim().Length > 0)
                        values.Add(item.Trim());
                }
                // Also counts items that were in values before the call; a null list throws into
                // the catch and gives false.
                return values.Count > 0;
            }
            catch (Exception ex)
            {
                Log.e("[Config] GetConfig " + type, ex);
                return false;
            }
        }
    }
}
