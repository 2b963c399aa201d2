/*
 * Carries serialized objects between local processes over named pipes. PipeClient.SendMsg turns an
 * object into bytes with PipeDef.SerializeExact and writes them to a named pipe on the local
 * machine, and the receiving side rebuilds the object with PipeDef.DeSerialize. TransferData and
 * RunningStatusData are the payloads. Both are marked serializable because BinaryFormatter refuses
 * types that are not, and every object placed in their argList must be serializable too. The
 * PipeDef string fields are the fixed pipe names that both ends must agree on.
 */
using Microsoft.Win32;
using Monitor_daNetLib4;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using static Monitor_daNetLib4.MonitorEnums;
using LogDebug;

namespace ACCPipes {
    public class PipeClient
    {
        /// <summary>
        /// Connects out-only to PipeName on the local machine ("."), waiting at most TimeOut
        /// milliseconds (10 000, ten seconds, by default). It then writes the whole payload and
        /// blocks until the reader has drained it. It returns true only after that. A connect
        /// timeout or any other exception gives false, so callers cannot tell the failure kinds
        /// apart.
        /// </summary>
        public bool SendMsg(string PipeName, object data, int TimeOut = 10000)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(
                    ".", PipeName,
                    PipeDirection.Out,
                    PipeOptions.Asynchronous))
                {
                    pipe.Connect(TimeOut);
                    byte[] rawdatas = PipeDef.SerializeExact(data);
                    pipe.Write(rawdatas, 0, rawdatas.Length);
                    pipe.WaitForPipeDrain();
                    return true;
                }
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
    }


    [Serializable]
    public class TransferData
    {
        public string PlugName;
        public string MonitorName;
        public Commands Command;
        public List<object> argList;
        public RegistryValueKind Registrytype;

        /// <summary>
        /// Leaves every field except argList at its default. MonitorDataHelper fills Command and
        /// argList afterwards.
        /// </summary>
        public TransferData() 
        {
            argList = new List<object>();
        }

        /// <summary>
        /// Sending data from plugin to PlugInSynchronizationSlaver
        /// </summary>
        public TransferData(object keypath, string targetName = null, object value = null, RegistryValueKind type = RegistryValueKind.Unknown, bool isBase = false)
        {
            // argList is positional: keypath first, then targetName if given, then value followed
            // by isBase if value is given. For example ("K", "N", 5) yields ["K", "N", 5, false].
            // A null targetName with value 5 yields ["K", 5, false], so the value shifts into the
            // second slot.
            argList = new List<object>();
            argList.Add(keypath);
            if (targetName != null) { argList.Add(targetName); }
            if (value != null) { argList.Add(value); argList.Add(isBase); }
        }


        /// <summary>
        /// Always three entries, [keypath, targetName, isBase], even when targetName is null.
        /// </summary>
        public TransferData(object keypath, string targetName, bool isBase)
        {
            argList = new List<object>();
            argList.Add(keypath);
            argList.Add(targetName);
            argList.Add(isBase);
        }
        public TransferData(string _PluginName, string _MonitorName)
        {
            PlugName = _PluginName;
            MonitorName = _MonitorName;
            argList = new List<object>();
        }
        public TransferData(string _PluginName, string _MonitorName, Commands _Command)
        {
            PlugName = _PluginName;
            MonitorName = _MonitorName;
            Command = _Command;
            argList = new List<object>();
        }
    }

    public class PipeDef
    {
        /// <summary>
        /// Pipe names must match exactly between sender and listener. Some end in _ACC and some do
        /// not, and that suffix is part of the name.
        /// </summary>
        public static string _ACCPipeName = "{F786B26F-1ADF-446E-813E-C4517690B603}_ACC";
        public static string _ACCServicePipeName = "{D11C21B4-D0FE-4CE0-9239-2C2749D585F1}_ACC";
        public static string _ACCPipeName_NamePipeManagment = "{E2CE7E3F-BC33-46B1-B63E-AE7EEB985A14}_ACC";

        public static string _ACCPipeName_LaunchSupport = "{2995920B-F61B-43CE-951C-57280D338178}_ACC";
        public static string _ACCPipeName_MoniorRunningStatusChange_TellUI = "{E2F130DE-3A26-491B-BBEE-23427A212278}_ACC";
        public static string _ACCPipeName_SMART_Checkup = "{4E2A4223-58F0-4364-AA51-2043EE5CD84E}_ACC";
        public static string _ACCPipeName_Checkup_SMART = "{3DCA8B56-F7E1-4D71-AFA2-D3A301B485AB}_ACC";
        public static string _ACCPipeName_Checkup_HardDrive = "{524A8EFC-4DB3-4350-AB3A-C88C093F6B68}_ACC";
        public static string _ACCPipeName_DiskDefrag = "{67200E52-1981-46BE-A737-AA8D79553F68}_ACC";
        public static string _ACCPipeName_JunKFileControl = "{F96E924A-872F-484C-B515-1E42431B8E8C}_ACC";
        public static string _ACCPipeName_SelfUpdateControl = "{0966D3B6-F511-4E81-8EED-EF9171CDF2E7}_ACC";

        public static string _PipeToken = "{91903FAF}";

        public static string _ACCPipeName_Launch_ACCstd = "{3F075462-230E-431B-9D23-CB815137E1C1}_ACC";
        public static string _ACCPipeName_Launch_ACCUI = "{29ABDE71-051C-497D-A53E-C193C97492FE}";
        public static string _ACCPipeName_ChecksupportHealthcontrol = "{08E793B2-C31D-4D08-8A2A-FEF1CE3CE14A}";
        public static string _ACCPipeName_Checkup_Memory = "{54E8153A-BBEB-440E-ADF0-48FC7DA7C903}_ACC";
        public static string _ACCPipeName_SystemHealthMonitor = "{FE08A6FC-EBA3-4BB1-9255-60158E403AFA}_ACC";

        /// <summary>
        /// Writes obj into memory with BinaryFormatter and returns the bytes. DeSerialize reverses
        /// this, which needs the reading process to load the same types.
        /// </summary>
        public static byte[] SerializeExact(object obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }
        public static object DeSerialize(byte[] rawdatas)
        {
            Log.i("[ACCStd] DeSerialize ==> start");
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream(rawdatas);
            Log.i("[ACCStd] DeSerialize ==> end");
            return bf.Deserialize(ms);
        }
        /// <summary>
        /// Copies the first Marshal.SizeOf(type) bytes into unmanaged memory and lets the
        /// marshaller build an instance of type from them. A shorter buffer gives null. Extra bytes
        /// are ignored: for a 16-byte struct, a 20-byte buffer uses bytes 0 to 15.
        /// </summary>
        public static object RawDeserialize(byte[] rawdatas, Type type)
        {
            int first = Marshal.SizeOf(type);
            if (first > rawdatas.Length)
            {
                return null;
            }
            IntPtr allocHGlobal = Marshal.AllocHGlobal(first);
            Marshal.Copy(rawdatas, 0, allocHGlobal, first);
            object structure = Marshal.PtrToStructure(allocHGlobal, type);
            Marshal.FreeHGlobal(allocHGlobal);
            return structure;
        }
       
    }

    /// <summary>
    /// Running-state notification for one monitor, routed by MonitorToUICallBackTable. argList
    /// stays null unless AddArgs is called.
    /// </summary>
    [Serializable]
    public class RunningStatusData
    {
        public string MonitorName;
        public MonitorRunningStatus Status;
        public List<object> argList;
        public RunningStatusData() { }
        public RunningStatusData(string _MonitorName, MonitorRunningStatus _Status)
        {
            Status = _Status;
            MonitorName = _MonitorName;
        }
        /// <summary>
        /// Stores the caller's list itself as argList, so later changes to that list show through
        /// this object.
        /// </summary>
        public void AddArgs(List<object> _data)
        {
            if(argList == null)
            {
                argList = new List<object>();
            }
            argList = _data;
        }
    }
}
