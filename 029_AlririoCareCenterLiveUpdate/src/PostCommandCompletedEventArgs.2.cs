/*
 * Completion data for a post command: ex, cancelled and the result string go to
 * AsyncCompletedEventArgs as Error, Cancelled and UserState.
 */
using System;
using System.ComponentModel;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void PostCommandCompletedEventHandler(PostCommandCompletedEventArgs e);

    public class PostCommandCompletedEventArgs : AsyncCompletedEventArgs
    {
        public PostCommandCompletedEventArgs(
            Exception ex, bool cancelled, string result
            ) : base(ex, cancelled, result)
        {

        }
    }
}
