/*
 * Event-argument classes that carry tune-up results from the code that does the work to the code
 * that listens for it. The payloads are a delete confirmation with a path and byte size, a
 * progress on/off flag tagged with a function, a formatted junk size, a speed-pin angle and
 * duration, scan counters with an animation time, and a plain confirmation. Each value is stored
 * by its constructor and read back through properties. Only the speed-pin arguments can be changed
 * after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities.GADefine;
using Alririo.CareCenter.ACCUtilities.GAFactory;
using LogDebug;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Event arguement for on or off delete item.
    /// </summary>
    public class DeleteItemEventArgs : EventArgs
    {
        private bool _bConfirm;
        private string _strFilePath;
        private long _longByte;

        /// <summary>
        /// Event arguement for on or off delete item.
        /// </summary>
        /// <param name="b_Confirm">confirm</param>
        public DeleteItemEventArgs(bool b_Confirm = false, string str_filepath = "", long long_Byte = 0)
        {
            _bConfirm = b_Confirm;
            _strFilePath = str_filepath;
            _longByte = long_Byte;
        }

        /// <summary>
        /// Read-only: a handler can see the flag set by the raiser but cannot change it.
        /// </summary>
        public bool Confirm
        {
            get { return _bConfirm; }
        }

        public string DeleteFilePath
        {
            get { return _strFilePath; }
        }
        /// <summary>
        /// Worked out again on each read from the stored byte count through ConvertFileSize at the
        /// MB level; the result is a long, so any fraction of a megabyte is lost, and SizeByte
        /// keeps the exact count.
        /// </summary>
        public long SizeMB
        {
            get { return TuneupUtility.Instance.ConvertFileSize(_longByte, TuneupUtility.FileSizeLevel.MB); }
        }
        public long SizeByte
        {
            get { return _longByte; }
        }
    }

    /// <summary>
    /// Event arguement for on or off monitor annimation.
    /// </summary>
    public class TuneUpProgressEventArgs : EventArgs
    {
        private bool _bProcessCircle;
        private TuneUpFunction _enProcessFunction;

        /// <summary>
        /// Event arguement for on or off monitor annimation.
        /// </summary>
        /// <param name="processing">on/off annimation</param>
        public TuneUpProgressEventArgs(bool processing = false, TuneUpFunction processFunction = TuneUpFunction.None)
        {
            _bProcessCircle = processing;
            _enProcessFunction = processFunction;
        }

        public bool Processing
        {
            get { return _bProcessCircle; }
        }

        public TuneUpFunction ProcessFunction
        {
            get { return _enProcessFunction; }
        }
    }

    public class JunkFileSizeEventArgs : EventArgs
    {
        private SizePresent _psizePresent;

        /// <summary>
        /// Keeps the SizePresent reference it is given, so handlers see that same object.
        /// </summary>
        public JunkFileSizeEventArgs(SizePresent sizePresent)
        {
            _psizePresent = sizePresent;
        }

        public SizePresent Present
        {
            get { return _psizePresent; }
        }
    }

    public class TuneupSpeedPinAnimationEventArgs : EventArgs
    {
        private double _duration;
        private double _angle;

        /// <summary>
        /// SpeedPinAnimation reads Duration as milliseconds and uses Angle as the RotateTransform
        /// target in degrees, so the defaults mean a 50 ms turn to 0 degrees.
        /// </summary>
        public TuneupSpeedPinAnimationEventArgs(double angle = 0, double duration = 50)
        {
            _duration = duration;
            _angle = angle;
        }

        /// <summary>
        /// Unlike the other argument classes, both values have setters, so an instance can be
        /// changed and raised again.
        /// </summary>
        public double Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public double Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }
    }
    /// <summary>
    /// Carries two long counters, TotalSize and ScannedSize, and leaves any ratio or percentage to
    /// the handler.
    /// </summary>
    public class ScanProgressEventArgs : EventArgs
    {
        private long _totalSize;
        private long _ScannedSize;
        public long TotalSize
        {
            get { return _totalSize; }
        }
        public long ScannedSize
        {
            get { return _ScannedSize; }
        }
        public double AnimateTime
        {
            get { return _animateTime; }
        }
        /// <summary>
        /// The constructor always overwrites this, so the value in effect is the animationTime
        /// argument, which is itself 80 by default.
        /// </summary>
        private double _animateTime = 80;
        public ScanProgressEventArgs(long total, long scanned, double animationTime = 80)
        {
            _totalSize = total;
            _ScannedSize = scanned;
            _animateTime = animationTime;
        }
    }
    public class ConfirmEventArgs : EventArgs
    {
        private bool _bConfirm;
        private string _strFilePath;
        /// <summary>
        /// Only the confirmation flag is set; nothing else is stored.
        /// </summary>
        public ConfirmEventArgs(bool isConfirm = false)
        {
            _bConfirm = isConfirm;
        }
        public bool IsConfirm
        {
            get { return _bConfirm; }
        }
    }
    public class TuneUpEvent
    {
        public TuneUpEvent()
        {
        }
    }
}
