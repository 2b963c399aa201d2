/*
 * Keeps the display DPI and brand string for the tune-up plugin in a lazily created shared
 * instance. The constructor asks the utilities library's environment checker once for each value.
 * After that, the DPI and Brand properties return the stored values without querying again.
 */
using PelroRix;
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Alririo.CareCenter.ACCUtilities;
using Alririo.ACC.LogDebug;


namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class CheckEnvironment
    {
        private const string NAME = "[CheckEnvironment] ";
        private int _iDPI;
        private string _strBrand;
        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the instance exists. The
        /// inner test under _pInstanceLock stops two threads that both saw null from each creating
        /// an instance.
        /// </summary>
        public static CheckEnvironment Instance
        {
            get
            {
                if (_pCheckEnvironment == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pCheckEnvironment == null)
                        {
                            _pCheckEnvironment = new CheckEnvironment();
                        }
                    }
                }
                return _pCheckEnvironment;
            }
        }
        private static CheckEnvironment _pCheckEnvironment = null;
        private static object _pInstanceLock = new Object();
        private string _strPluginType = string.Empty;
        /// <summary>
        /// Both values are read once here, so later changes to DPI or brand are not seen by this
        /// instance.
        /// </summary>
        public CheckEnvironment()
        {
            _iDPI = Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckDPI();
            _strBrand = Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckBrand();
        }
        public int DPI { get { return _iDPI; } }

        public string Brand { get { return _strBrand; } }
    }
}
