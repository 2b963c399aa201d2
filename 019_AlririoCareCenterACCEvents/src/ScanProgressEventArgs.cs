/*
 * Reports scan progress as a total size, a scanned size and an animation duration to
 * ScanProgressEventHandler subscribers; all three are set once in the constructor.
 */
using System;

namespace Alririo.CareCenter.ACCEvents
{
    public class ScanProgressEventArgs : EventArgs
    {
        private Int64 _totalSize;
        private Int64 _ScannedSize;

        public Int64 TotalSize
        {
            get { return _totalSize; }
        }

        public Int64 ScannedSize
        {
            get { return _ScannedSize; }
        }

        public double AnimateTime { get { return _animateTime; } }

        /// <summary>
        /// The constructor always overwrites this initializer, and its optional parameter supplies
        /// the same default of 80.
        /// </summary>
        private double _animateTime = 80;

        public ScanProgressEventArgs(Int64 total, Int64 scanned, double animationTime = 80)
        {
            _totalSize = total;
            _ScannedSize = scanned;
            _animateTime = animationTime;
        }
    }

    public delegate void ScanProgressEventHandler(object sender, ScanProgressEventArgs e);
}
