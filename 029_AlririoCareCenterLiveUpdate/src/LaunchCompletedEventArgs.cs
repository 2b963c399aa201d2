/*
 * Launch completion data: the base class receives ex as Error, cancelled as Cancelled and the
 * result string as UserState.
 */
using System;
using System.ComponentModel;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void LaunchCompletedHandler(LaunchCompletedEventArgs e);

    public class LaunchCompletedEventArgs : AsyncCompletedEventArgs
    {
        public LaunchCompletedEventArgs(Exception ex, bool cancelled, string result)
            : base(ex, cancelled, result)
        {

        }
    }
}
