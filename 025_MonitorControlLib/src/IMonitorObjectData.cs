/*
 * Wraps one IMonitorObject with the plugin's shared MonitorDataHelper and drives its life cycle
 * through SetStatus: first launch, start, stop, sync to the registry status, and release. Start
 * and stop write the new status to the registry, and the in-memory status follows the result of
 * that write. Registry values are reloaded into the object's _valueLists before a sync or an
 * update, so the object acts on current values. The selector calls these methods synchronously,
 * one monitor at a time.
 */
using LogDebug;
using Microsoft.Win32;
using Monitor_daNetLib4;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonitorControlLib
{
    public class IMonitorObjectData
    {
		public string _monitorName = string.Empty;
        public System.Threading.Thread _Thread;

        public IMonitorObject _monitorObj;

        MonitorDataHelper _dataHelper;

        /// <summary>
        /// Hands the shared helper to the monitor object, so the object's own registry methods work
        /// from this point on.
        /// </summary>
        public IMonitorObjectData(IMonitorObject obj,MonitorDataHelper helper)
        {
            _monitorName = obj._monitorName;
            _monitorObj = obj;
            _dataHelper = helper;
            _monitorObj._dataHelper = _dataHelper;
            
            // The thread runs SetStatus with ThreadInitial, which matches no case, so it ends at once.
            // Release later aborts this thread.
            _Thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SetStatus)) ;
            _Thread.Start(MonitorEnums.MonitorObjectStatus.ThreadInitial);
        }

        /// <summary>
        /// Checks only that each default value name exists under the monitor's key, not what the
        /// value holds. Example: defaults A and B with only A in the registry return false at B,
        /// and NormalLaunch then runs FirstLaunch. A monitor with no defaults counts as complete.
        /// </summary>
        public bool IsDefaultRegKeyComplete()
        {
            Log.i("[ACCStd] IMonitonObject " + _monitorName + " IsDefaultRegKeyComplete Start");
            bool result = true;
            Dictionary<string, object> rKeyTable = _dataHelper.GetAllRegistryKeyValue(_monitorName);
            List<ObjectValue> defaultValues = _monitorObj.GetDefaultValues();
            if (defaultValues == null)
                return true;
            if (defaultValues.Count == 0)
                return true;
            Log.i("[ACCStd] rKeyTable count = " + rKeyTable.Count);
            Log.i("[ACCStd] defaultValues count = " + defaultValues.Count);
            foreach(ObjectValue v in defaultValues)
            {
                if (rKeyTable.ContainsKey(v._name))
                {
                    Log.i("[ACCStd] " + v._name + " is in Registry key table");
                }
                else
                {
                    Log.i("[ACCStd] " + v._name + " isn't in Registry key table!!!!!!! install error");
                    result = false;
                    break;
                }
            }
            return result;
        }

        public void SetStatus(object obj)
        {
            if (obj == null) return;

            // Starts as true, so Release and unmatched statuses such as ThreadInitial never count
            // as failures.
            bool isSuccess = true;

            // An object that is neither a boxed MonitorObjectStatus nor its underlying integer
            // type throws InvalidCastException at this cast.
            MonitorEnums.MonitorObjectStatus _newStatus = (MonitorEnums.MonitorObjectStatus)obj;

            switch ((MonitorEnums.MonitorObjectStatus)_newStatus)
            {
                case MonitorEnums.MonitorObjectStatus.FirstLaunch:
                    isSuccess = FirstLaunch();
                    break;
                case MonitorEnums.MonitorObjectStatus.StartMonitor:
                    isSuccess = StartMonitor();
                    break;
                case MonitorEnums.MonitorObjectStatus.StopMonitor:
                    isSuccess = StopMonitor();
                    break;
                case MonitorEnums.MonitorObjectStatus.SyncMonitorStatusAsRegistryKey:
                    isSuccess = SyncMonitorStatusAsRegistryKey();
                    break;
                case MonitorEnums.MonitorObjectStatus.Release:
                    Release();
                    break;
                default: break;
            }

            if (!isSuccess)
                WriteErrorLog();
        }

        /// <summary>
        /// Reloads the registry values, then applies the MonitorStatus attribute: Enable starts the
        /// monitor, Disable stops it, and Unknow only marks it. Without MonitorStatus nothing
        /// happens, except that ACCSupportMonitor.MonitorSendOOBE is started anyway with exceptions
        /// swallowed, and the call still returns false.
        /// </summary>
        public bool SyncMonitorStatusAsRegistryKey()
        {
            bool isSuccess = false;
            ReGetRegistryKeyTable();
            if (!_monitorObj._valueLists.ContainsKey(MonitorEnums.Attributes.MonitorStatus.ToString())
                && !_monitorObj.ToString().Equals("ACCSupportMonitor.MonitorSendOOBE"))
            {
                return isSuccess;
            }
            if (!_monitorObj._valueLists.ContainsKey(MonitorEnums.Attributes.MonitorStatus.ToString())
                 && _monitorObj.ToString().Equals("ACCSupportMonitor.MonitorSendOOBE"))
            {
                try
                {
                    StartMonitor();
                }
                catch (Exception e)
                {

                }
                
                return isSuccess;
            }
            // Reached only when MonitorStatus is present. An unmatched value falls to the default
            // branch and the call returns false.
            MonitorEnums.MonitorStatus _defaultStatus = MonitorEnums.ConvertStringToEnum_MonitorStatus(_monitorObj._valueLists[MonitorEnums.Attributes.MonitorStatus.ToString()]);
            switch (_defaultStatus)
            {
                case MonitorEnums.MonitorStatus.Enable:
                    isSuccess = StartMonitor();
                    break;
                case MonitorEnums.MonitorStatus.Disable:
                    isSuccess = StopMonitor();
                    break;
                case MonitorEnums.MonitorStatus.Unknow:
                    _monitorObj._monitorStatus = MonitorEnums.MonitorStatus.Unknow;
                    break;
                default: break;
            }
            return isSuccess;
        }

        public bool FirstLaunch()
        {
            bool isSuccess = false;

            //sync registry key
            isSuccess = _dataHelper.UpdateMonitorStatusStatus(_monitorName, _monitorObj._monitorStatus);

            //write default value
            _monitorObj.WriteDefaultRegistrys();

            return isSuccess;
        }

        public void ReGetRegistryKeyTable()
        {
            _monitorObj._valueLists = _dataHelper.GetAllRegistryKeyValue(_monitorName);
        }

        public bool StartMonitor()
        {
            bool isSuccess = false;
            
            // The monitor's own return value is ignored; success means the registry now records
            // Enable.
            _monitorObj.StartMonitor();
            isSuccess = _dataHelper.UpdateMonitorStatusStatus(_monitorName, MonitorEnums.MonitorStatus.Enable);
            // Marked Disable first, so a failed registry write leaves the object Disable even
            // though its StartMonitor has already run.
            _monitorObj._monitorStatus = MonitorEnums.MonitorStatus.Disable;
            if (isSuccess)
            {
                _monitorObj._monitorStatus = MonitorEnums.MonitorStatus.Enable;
            }
            
            return isSuccess;
        }


        public bool UpdateMonitor(List<ObjectValue> _newValues)
        {
            bool isSuccess = false;

            // The values are written and reloaded first, so the object's UpdateMonitor sees them
            // in _valueLists, and its result becomes the returned one.
            _dataHelper.UpdateValueTable(_monitorName, _newValues);
            ReGetRegistryKeyTable();
            isSuccess = _monitorObj.UpdateMonitor();

            return isSuccess;
        }

        public bool StopMonitor()
        {
            bool isSuccess = false;
            isSuccess = _monitorObj.StopMonitor();
            // Replaces the monitor's own result, so only the registry write decides success and
            // the status change.
            isSuccess = _dataHelper.UpdateMonitorStatusStatus(_monitorName, MonitorEnums.MonitorStatus.Disable);
            if (isSuccess)
            {
                _monitorObj._monitorStatus = MonitorEnums.MonitorStatus.Disable;
            }
            return isSuccess;
        }

        public void Release()
        {
            // Aborts the thread started in the constructor and drops the reference to it.
            _Thread.Abort();
            _Thread.DisableComObjectEagerCleanup();
            _Thread = null;
        }

        public void WriteErrorLog()
        { 
        }
    }
}
