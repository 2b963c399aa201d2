/*
 * Scores a list of startup entries by the load carried by the entries marked for disabling, and
 * counts entries. Each method walks the collection by index and reads only Action and Appimpact.
 * Nothing is stored between calls, so the one shared instance from Instance holds no state. The
 * Total and Current weights differ only in how they score an impact level outside the four named
 * ones.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    class CalStartupPerfLoadingAlgo
    {
        static private CalStartupPerfLoadingAlgo _pCalStartupPerfLoadingAlgo = null;
        static private object _pInstanceLock = new object();
        /// <summary>
        /// Creates the shared instance lazily with double-checked locking. The outer null test
        /// skips the lock once the instance exists, and the inner test stops two threads that both
        /// passed the outer test from each building one. The public constructor still lets callers
        /// make their own instances.
        /// </summary>
        public static CalStartupPerfLoadingAlgo Instance
        {
            get
            {
                if (null == _pCalStartupPerfLoadingAlgo)
                {
                    lock (_pInstanceLock)
                    {
                        if (null == _pCalStartupPerfLoadingAlgo)
                        {
                            _pCalStartupPerfLoadingAlgo = new CalStartupPerfLoadingAlgo();
                        }
                    }
                }
                
                return _pCalStartupPerfLoadingAlgo;
            }
        }

        public CalStartupPerfLoadingAlgo()
        {
        }

        /// <summary>
        /// Sums a weight over entries whose Action is ACT_DISABLE: Unknown adds 20, High 10, Medium
        /// 5, Low 1 and any other level 0. Entries with other actions add nothing. For example,
        /// disabled Unknown, High and Low entries plus an enabled High entry give 20 + 10 + 1 = 31.
        /// A null collection throws from Enumerable.Count.
        /// </summary>
        public int TotalLoadingAPPImpactWeight(ObservableCollection<StartupPerfData>  startupAPPs)
        {
            int WGroup = 0;
            for (int i = 0; i < Enumerable.Count(startupAPPs); i++)
            {
                if (startupAPPs[i].Action == PelroRix.ActionType.ACT_DISABLE)
                {
                    if (startupAPPs[i].Appimpact == ApplicationImactLevel.Unknown)
                    {
                        WGroup += 20;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.High)
                    {
                        WGroup += 10;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Medium)
                    {
                        WGroup += 5;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Low)
                    {
                        WGroup += 1;
                    }
                }
            }
            return WGroup;
        }

        /// <summary>
        /// Uses the same weights as TotalLoadingAPPImpactWeight, except that a disabled entry with
        /// any impact level outside the four named ones also adds 20. For the same list it
        /// therefore never scores lower than that method.
        /// </summary>
        public int CurrentLoadingAPPImpactWeight(ObservableCollection<StartupPerfData> startupAPPs)
        {
            int WGroup = 0;
            for (int i = 0; i < Enumerable.Count(startupAPPs); i++)
            {
                if (startupAPPs[i].Action == PelroRix.ActionType.ACT_DISABLE)
                {
                    if (startupAPPs[i].Appimpact == ApplicationImactLevel.Unknown)
                    {
                        WGroup += 20;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.High)
                    {
                        WGroup += 10;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Medium)
                    {
                        WGroup += 5;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Low)
                    {
                        WGroup += 1;
                    }
                    else
                    {
                        WGroup += 20;
                    }                    
                }

            }

            return WGroup;

        }
        /// <summary>
        /// Counts every entry whatever its Action, so it gives the same number as the collection's
        /// Count.
        /// </summary>
        public int TotalLoadingAPPNumber(ObservableCollection<StartupPerfData> startupAPPs)
        {
            int Weight = 0;
            for (int i = 0; i < Enumerable.Count(startupAPPs); i++)
            {
                Weight++;
            }
            return Weight;
        }

        /// <summary>
        /// Counts only entries whose Action is ACT_DISABLE, the same entries the weight methods
        /// score.
        /// </summary>
        public int CurrentLoadingAPPNumber(ObservableCollection<StartupPerfData> startupAPPs)
        {
            int Weight = 0;
            for (int i = 0; i < Enumerable.Count(startupAPPs); i++)
            {
                if (startupAPPs[i].Action == PelroRix.ActionType.ACT_DISABLE)
                {
                    Weight++;
                }
            }
            return Weight;
        }

    }

}
