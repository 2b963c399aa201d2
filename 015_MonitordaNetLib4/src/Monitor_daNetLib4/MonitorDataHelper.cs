/*
 * Keeps per-monitor settings under HKEY_CURRENT_USER\SOFTWARE\OEM\CareCenter\<plugin>\<monitor>.
 * Settings are read directly from the registry but written only by sending TransferData requests
 * over the pipe named PipeDef._ACCPipeName: Commands.CreateCUKey to create a key and
 * Commands.SetCUValue to write a value. Most of these sends run on new threads, so callers return
 * at once. _updatedKeyHistory holds monitor names whose key creation was already requested, so
 * later status updates skip that step until Release clears it. The Update methods return before
 * the listener acts, so their result says nothing about whether the registry changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using static Monitor_daNetLib4.MonitorEnums;
using Microsoft.Win32;
using LogDebug;
using ACCPipes;

namespace Monitor_daNetLib4 {
    public class MonitorDataHelper
    {
        public const string _keyPath_projectName = @"SOFTWARE\OEM\CareCenter";
        /// <summary>
        /// Empty until a plugin is given to the constructor. While it is empty, Path.Combine
        /// returns the monitor name alone, so monitor keys are addressed directly under
        /// HKEY_CURRENT_USER.
        /// </summary>
        public string _keyPath_plugin = string.Empty;
        public List<string> _updatedKeyHistory;
        public Plugins _pluginName;

        /// <summary>
        /// Requests the project key and, for a known plugin, the plugin key, each on its own
        /// thread, so the two requests may reach the listener in either order. For Plugins.CheckUp
        /// the plugin key is SOFTWARE\OEM\CareCenter\CheckUp.
        /// </summary>
        public MonitorDataHelper(Plugins _pName = Plugins.Unknow)
        {
            _updatedKeyHistory = new List<string>();

            Thread threadObj_LocalRegistry_ProjectName = new Thread(() => { CheckKeyExistAndCreate(_keyPath_projectName); });
            threadObj_LocalRegistry_ProjectName.Start();

            if (_pName != Plugins.Unknow)
            {
                _pluginName = _pName;
                _keyPath_plugin = Path.Combine(_keyPath_projectName, _pName.ToString());
                Thread threadObj_LocalRegistry_Plugins = new Thread(() => { CheckKeyExistAndCreate(_keyPath_plugin); });
                threadObj_LocalRegistry_Plugins.Start();
            }
        }

        /// <summary>
        /// Requests the monitor key on a thread only the first time the name is seen, then writes
        /// the status on another thread. For plugin CheckUp, monitor "Junk" and Enable, the write
        /// targets SOFTWARE\OEM\CareCenter\CheckUp\Junk with value MonitorStatus = "Enable", which
        /// ConvertStringToEnum_MonitorStatus reads back. The two threads are not ordered, and true
        /// is returned without waiting.
        /// </summary>
        public bool UpdateMonitorStatusStatus(string _monitorName, MonitorStatus _status)
        {
            bool result = true;
            string _keyPath = Path.Combine(_keyPath_plugin, _monitorName);
            if (!_updatedKeyHistory.Contains(_monitorName))
            {
                Thread threadObj_LocalRegistry = new Thread(() => { CheckKeyExistAndCreate(_keyPath); });
                threadObj_LocalRegistry.Start();
            }
            _updatedKeyHistory.Add(_monitorName);
            Thread threadObj_MonitorStatus = new Thread(() => { WriteKey(_keyPath, Attributes.MonitorStatus.ToString(), _status.ToString(), RegistryValueType.toString); });
            threadObj_MonitorStatus.Start();
            return result;
        }
        /// <summary>
        /// Here the create request runs on the calling thread and can block up to the ten-second
        /// connect timeout; only the write goes to a new thread. This method does not add the name
        /// to _updatedKeyHistory, so the create request is sent on every call unless
        /// UpdateMonitorStatusStatus has already recorded the name.
        /// </summary>
        public bool UpdateValue(string _monitorName, string _valueName, object _newValue, RegistryValueType _enumType = RegistryValueType.toString)
        {
            bool result = true;
            string _keyPath = Path.Combine(_keyPath_plugin, _monitorName);

            if (!_updatedKeyHistory.Contains(_monitorName))
            {
                CheckKeyExistAndCreate(_keyPath);
            }
            Thread threadObj_LocalRegistry_UpdateOne = new Thread(() => { WriteKey(_keyPath, _valueName, _newValue, _enumType); });
            threadObj_LocalRegistry_UpdateOne.Start();

            return result;
        }
        /// <summary>
        /// Hands each ObjectValue to UpdateValue in list order. Returns true once all are handed
        /// off, or false if one throws, in which case later items are not sent.
        /// </summary>
        public bool UpdateValueTable(string _monitorName, List<ObjectValue> _newValues)
        {
            bool result = false;
            string _keyPath = Path.Combine(_keyPath_plugin, _monitorName);
            try
            {
                foreach (var item in _newValues)
                {
                    UpdateValue(_monitorName, item._name, item._value, item._type);
                }
                result = true;
            }
            catch (Exception)
            { }
            return result;
        }
        /// <summary>
        /// Reads straight from HKEY_CURRENT_USER rather than through the pipe. Returns null when
        /// either the key or the value is absent.
        /// </summary>
        public object GetRegistryKeyValue(string _monitorName,  string _valueName) {
            object result = null;
            string _keyPath = Path.Combine(_keyPath_plugin, _monitorName);

            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(_keyPath))
            {
                if (rk == null)
                {
                    return result;
                }
                result = rk.GetValue(_valueName);
            }
            return result;
        }
        /// <summary>
        /// Returns every value under the monitor key, keyed by value name. An absent key gives an
        /// empty dictionary, not null.
        /// </summary>
        public Dictionary<string, object> GetAllRegistryKeyValue(string _monitorName)
        {
            Dictionary<string, object> _resultData = new Dictionary<string, object>();
            string _keyPath = Path.Combine(_keyPath_plugin, _monitorName);

            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(_keyPath))
            {
                if (rk == null)
                {
                    return _resultData;
                }
                string[] names = rk.GetValueNames();
                foreach (var name in names)
                {
                    object value = rk.GetValue(name);
                    _resultData.Add(name, value);
                }
            }
            return _resultData;
        }
        /// <summary>
        /// Lists the monitor key names under the plugin key, or returns null when that key does not
        /// exist.
        /// </summary>
        public string[] GetAllSubKeyNames()
        {
            string[] names = null;
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(_keyPath_plugin))
            {
                if (rk == null)
                {
                    return null;
                }
                names = rk.GetSubKeyNames();
            }
            return names;
        }


        /// <summary>
        /// Checks nothing locally: it only sends a CreateCUKey request with the path and ignores
        /// whether the send succeeded.
        /// </summary>
        private void CheckKeyExistAndCreate(string _path)
        {
            TransferData data = new TransferData();
            data.Command = Commands.CreateCUKey;
            data.argList.Add(_path);
            PipeClient pClient = new PipeClient();
            pClient.SendMsg(PipeDef._ACCPipeName, data, 10000);
        }
        /// <summary>
        /// argList is [key path, value name, value]. Registrytype tells the listener to store a
        /// String for toString or a DWord for toInteger.
        /// </summary>
        private bool WriteKey(string key, string _valueName, object _newValue, RegistryValueType _enumType)
        {
            bool result = true;
            TransferData data = new TransferData();
            data.argList.Add(key);
            data.argList.Add(_valueName);
            data.argList.Add(_newValue);

            try
            {
                switch (_enumType)
                {
                    case RegistryValueType.toString:
                        {
                            data.Registrytype = RegistryValueKind.String;
                            break;
                        }
                    case RegistryValueType.toInteger:
                        {
                            data.Registrytype = RegistryValueKind.DWord;
                            break;
                        }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            data.Command = Commands.SetCUValue;
            PipeClient pClient = new PipeClient();
            bool SendSucceed = false;
            try
            {
                // Makes up to three attempts; once a send succeeds, the remaining iterations do
                // nothing. Each attempt may wait ten seconds to connect, so with no listener this
                // thread is held about thirty seconds. The send outcome does not change the
                // returned value.
                for (int i = 0; i < 3;i++) 
                {
                    if (!SendSucceed)
                    {
                        SendSucceed = pClient.SendMsg(PipeDef._ACCPipeName, data);

                    }
                }
            }
            catch (Exception ee)
            {
                Log.e($"[MonitorDataHelper] RegistryManagement: WriteKey exception --> " + ee.Message);
            }
            return result;
        }

        /// <summary>
        /// After clearing, the next status update for any monitor sends its create request again.
        /// </summary>
        public void Release()
        {
            _updatedKeyHistory.Clear();
        }
    }

    /// <summary>
    /// One named value with its storage type, as consumed by UpdateValueTable and produced by
    /// MonitorEnums.ConvertArgs.
    /// </summary>
    [Serializable]
    public class ObjectValue
    {
        public object _value;
        public RegistryValueType _type;
        public string _name = string.Empty;

        public ObjectValue(string name, object value, RegistryValueType type)
        {
            _name = name; _value = value; _type = type;
        }
    }
}
