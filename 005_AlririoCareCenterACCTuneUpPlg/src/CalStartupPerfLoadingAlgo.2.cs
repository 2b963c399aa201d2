/*
 * Computes startup-impact figures from a collection of StartupPerfData entries: two weighted sums
 * and two counts. Each method walks the collection by index and keeps no state between calls, so
 * the shared Instance can serve any collection. Only entries whose Action is Enable are weighted,
 * and every method but TotalLoadingAPPNumber counts only those. An empty collection gives 0 from
 * every method, and a null one makes the Count() call throw.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    class CalStartupPerfLoadingAlgo
    {
        private static CalStartupPerfLoadingAlgo _pCalStartupPerfLoadingAlgo;
        private static object _pInstanceLock = new object();
        /// <summary>
        /// Created lazily on first read; the second null check inside the lock stops two threads
        /// that both saw null from each building an instance.
        /// </summary>
        public static CalStartupPerfLoadingAlgo Instance
        {
            get
            {
                if (_pCalStartupPerfLoadingAlgo == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pCalStartupPerfLoadingAlgo == null)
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
        /// Only enabled apps count. None and VeryHigh add 20, High 10, Medium 5, Low 1, and any other level
        /// adds nothing. For example, two enabled High apps and one enabled Low app give 21.
        /// </summary>
        public int TotalLoadingAPPImpactWeight(ObservableCollection<StartupPerfData> startupAPPs)
        {
            int Number = 0;
            for (int i = 0; i < startupAPPs.Count(); i++)
            {
                if (startupAPPs[i].Action == OperationTypes.Enable)
                {
                    if (startupAPPs[i].Appimpact == ApplicationImactLevel.None || startupAPPs[i].Appimpact == ApplicationImactLevel.VeryHigh)
                    {
                        Number += 20;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.High)
                    {
                        Number += 10;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Medium)
                    {
                        Number += 5;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Low)
                    {
                        Number += 1;
                    }
                }
            }
            return Number;
        }

        /// <summary>
        /// Weights enabled apps like TotalLoadingAPPImpactWeight, except that every level other
        /// than None, High, Medium and Low falls to the final else and adds 20, where the other
        /// method adds nothing for a level outside its list. For example, one enabled VeryHigh app
        /// and one enabled Medium app give 20 + 5 = 25.
        /// </summary>
        public int CurrentLoadingAPPImpactWeight(ObservableCollection<StartupPerfData> startupAPPs)
        {
            int Number = 0;
            for (int i = 0; i < startupAPPs.Count(); i++)
            {
                if (startupAPPs[i].Action == OperationTypes.Enable)
                {
                    if (startupAPPs[i].Appimpact == ApplicationImactLevel.None)
                    {
                        Number += 20;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.High)
                    {
                        Number += 10;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Medium)
                    {
                        Number += 5;
                    }
                    else if (startupAPPs[i].Appimpact == ApplicationImactLevel.Low)
                    {
                        Number += 1;
                    }
                    else
                    {
                        Number += 20;
                    }
                }
            }
            return Number;
        }

        /// <summary>
        /// Counts every entry whatever its Action, so the result equals the collection's Count().
        /// </summary>
        public int TotalLoadingAPPNumber(ObservableCollection<StartupPerfData> startupAPPs)
        {

            int Number = 0;
            for (int i = 0; i < startupAPPs.Count(); i++)
            {
                Number++;
            }
            return Number;
        }

        /// <summary>
        /// Counts only entries whose Action is Enable; three entries with one disabled give 2.
        /// </summary>
        public int CurrentLoadingAPPNumber(ObservableCollection<StartupPerfData> startupAPPs)
        {

            int Number = 0;
            for (int i = 0; i < startupAPPs.Count(); i++)
            {
                if (startupAPPs[i].Action == OperationTypes.Enable)
                {
                    Number++;
                }
            }
            return Number;
        }
    }
}
