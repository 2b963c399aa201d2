/*
 * Holds a revision string, an overall support flag and a nested group of string-valued function
 * settings that is created with the object.
 */
namespace Library
{
    public class _SMBIOS172
    {
        public string Revision { get; set; }
        public bool IsFunctionSupport { get; set; }

        /// <summary>
        /// Created by the initializer, so a new instance never starts with a null group.
        /// </summary>
        public _FunctionSupport FunctionSupport = new _FunctionSupport();

        public class _FunctionSupport
        {
            public string iRST { get; set; }
            public string WirelessConnection { get; set; }
            public string HDDCacheSolution { get; set; }
            public string LANConnection { get; set; }
            public string RAIDMode { get; set; }
            public string SecondBattery { get; set; }
        }
    }
}
