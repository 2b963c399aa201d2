/*
 * Provides .NET Remoting objects through which clients and a server exchange string lists and
 * status notices. Clients call RomoteObjSvr methods, which invoke its delegate fields for server
 * code and, for messages, keep the latest list in RLS. The server calls
 * RomoteObjClt.SendMessageToClient to invoke ServerMessageReceived on the client side. Delegates
 * must be assigned before calls arrive, or those notifications are skipped.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;


namespace VelriVik

{
    /// <summary>
    /// Serializable, so instances cross the remoting boundary by value rather than by reference.
    /// </summary>
    [Serializable]
    public class RemoObj_String
    {
        public List<String> StringList = new List<String>();

        public RemoObj_String()
        { }

        public RemoObj_String(List<String> s)
        {
            StringList = s;
        }
    }

    public class MessageReceiveArg : EventArgs
    {
        public List<String>  Message { get; set; }
        public MessageReceiveArg(List<String> s)
        {
            Message = s;
        }
    }

    public class UIOpenCloseReceiveArg : EventArgs
    {
        public bool UiOpen;
        public UIOpenCloseReceiveArg(bool UIOpen)
        {
            UiOpen = UIOpen;
        }
    }

    public class RomoteObjSvr : MarshalByRefObject
    {
        public RemoObj_String RLS;

        public EventHandler<MessageReceiveArg> ClientMessageReceived;

        public EventHandler<EventArgs> ClientOnlineInfoReceived;

        public EventHandler<UIOpenCloseReceiveArg> ClientOpenClosedReceive;


        public RomoteObjSvr()
        {
            RLS = new RemoObj_String();
        }

        /// <summary>
        /// Returning null gives an infinite lease, so remoting never disconnects this object for
        /// inactivity.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }


        /// <summary>
        /// Write-only; replaces the stored list without invoking ClientMessageReceived.
        /// </summary>
        public List<String> RemoObjString { set { RLS.StringList = value; } }

        /// <summary>
        /// Handlers run before RLS is updated, so during the callback RLS still holds the previous
        /// list; the list is stored even with no handler attached.
        /// </summary>
        public void SendMessageToServer(List<String> msg)
        {
            if (this.ClientMessageReceived != null)
                this.ClientMessageReceived(this, new MessageReceiveArg(msg));

            RLS.StringList = msg;
        }

        public void SendClientOnlineMessage()
        {
            if (this.ClientOnlineInfoReceived != null)
                this.ClientOnlineInfoReceived(this, new EventArgs());

        }


        public void SendUIOpenCloseToServer(bool UIOpen)
        {
            if (this.ClientOpenClosedReceive != null)
                this.ClientOpenClosedReceive(this, new UIOpenCloseReceiveArg(UIOpen));

        }
    }

    public class RomoteObjClt : MarshalByRefObject
    {
        public EventHandler<MessageReceiveArg> ServerMessageReceived;

        public RomoteObjClt()
        { }


        public override object InitializeLifetimeService()
        {
            return null;
        }


        public void SendMessageToClient(List<String> s)
        {
           
            if (this.ServerMessageReceived != null)
                this.ServerMessageReceived(this, new MessageReceiveArg(s));
        }
    }


}
