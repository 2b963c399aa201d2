namespace DiagnosticPlugin
{
    /// <summary>
    /// The one pool that reads SMART information for every caller.
    /// </summary>
    public static class SMARTInfoThreadPool
    {
        private static QueueScheduler.ADSThreadPool m_ThreadPoolInstance = new QueueScheduler.ADSThreadPool();

        public static QueueScheduler.ADSThreadPool ThreadPoolInstance
        {
            get { return m_ThreadPoolInstance; }
        }
    }
}
