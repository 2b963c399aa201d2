/*
 * Wraps the outcome of a diagnosis as AsyncCompletedEventArgs for handlers of the delegate
 * declared here.
 */
using System;
using System.ComponentModel;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void DiagnoseCompletedEventHandler(DiagnoseCompletedEventArgs e);

    public class DiagnoseCompletedEventArgs : AsyncCompletedEventArgs
    {
        private Exception ex;

        /// <summary>
        /// Cancelled is always true, and ex becomes Error.
        /// </summary>
        public DiagnoseCompletedEventArgs( Exception ex )
            : base( ex, true, null )
        {
            this.ex = ex;

        }
    }
}
