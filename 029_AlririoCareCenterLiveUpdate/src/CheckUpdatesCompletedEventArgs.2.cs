/*
 * Delegate and empty event arguments for a finished update check.
 */
using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void CheckUpdatesCompletedHandler(CheckUpdatesCompletedEventArgs e);

    public class CheckUpdatesCompletedEventArgs : EventArgs
    {

    }
}
