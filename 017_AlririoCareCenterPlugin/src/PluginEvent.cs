/*
 * Event payload that plugins raise through the PluginEvent delegate field: an event type, None or
 * TileUpdate, plus an optional message.
 */
using System;

namespace Alririo.CareCenter.Plugin
{
    public enum PluginEventType
    {
        None,
        TileUpdate
    }

    public delegate void PluginEventTypeHandler(object source, PluginEventArgs e);

    public class PluginEventArgs : EventArgs
    {
        PluginEventType _enEventType = PluginEventType.None;
        string _strErrorMsg = string.Empty;
        public PluginEventArgs(PluginEventType error)
        {
            _enEventType = error;
        }

        /// <summary>
        /// Chains to the one-argument constructor to set the type, then stores the message; the
        /// other constructor leaves the message empty.
        /// </summary>
        public PluginEventArgs(PluginEventType error, string errorMsg) : this(error)
        {
            _strErrorMsg = errorMsg;
        }

        public PluginEventType m_enEventType
        {
            get { return _enEventType; }
        }
        public string m_strErrorMsg
        {
            get { return _strErrorMsg; }

        }
    }
}
