/*
 * Passes a single completion message to TestAllDoneEventHandler subscribers; the message is set at
 * construction and read through Message.
 */
using System;

namespace Alririo.CareCenter.ACCEvents
{
    public delegate void TestAllDoneEventHandler(object source, TestAllDoneEventArgs e);
    public class TestAllDoneEventArgs : EventArgs
    {
        public TestAllDoneEventArgs(string message)
        {
            _strMessage = message;
        }
        private string _strMessage;
        public string Message
        {
            get { return _strMessage; }
        }
    }
}
