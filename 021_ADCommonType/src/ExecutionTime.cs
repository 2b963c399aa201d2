/*
 * Measures a run from construction, when the start time is taken from DateTime.Now, to the moment
 * m_EndTime is assigned. Interactive time recorded in between is subtracted. Each interactive span
 * is recorded by setting m_IStartTime and then m_IEndTime. Example: start 10:00:00, a span from
 * 10:01:00 to 10:01:30 and end 10:05:00 give 300 − 30 = 270 seconds.
 */
using System;

namespace ADCommonType
{
    public class ExecutionTime
    {
        private double _InteractiveTime = 0.0;
        private DateTime? _StartTime = null;
        private DateTime? _EndTime = null;
        private double? _ExecutionTime = null;

        private DateTime? _IStartTime = null;
        private DateTime? _IEndTime = null;

        public ExecutionTime()
        {
            _StartTime = System.DateTime.Now;
        }

        public DateTime? m_IStartTime
        {
            get { return _IStartTime; }
            set { _IStartTime = value; }
        }

        public DateTime? m_IEndTime
        {
            get { return _IEndTime; }
            set {
                _IEndTime = value;
                // If m_IStartTime is still null, the difference is null and the cast throws
                // InvalidOperationException.
                TimeSpan ts = (TimeSpan)(_IEndTime - _IStartTime);
                _InteractiveTime += ts.TotalSeconds;
                LogDebug.Log.d("[ExecutionTime] _InteractiveTime: " + _InteractiveTime);
            }
        }

        public DateTime? m_StartTime 
        { 
            get { return _StartTime; } 
        }

        public DateTime? m_EndTime 
        { get { return _EndTime; }
            set { 
                _EndTime = value;

                TimeSpan ts = (TimeSpan)(_EndTime - _StartTime);
                // Computed only here, so spans recorded after this assignment count only if the
                // end time is set again.
                _ExecutionTime = ts.TotalSeconds - _InteractiveTime;

                LogDebug.Log.d("[ExecutionTime] ts.TotalSeconds -_InteractiveTime: " + ts.ToString());
                LogDebug.Log.d("[ExecutionTime] _ExecutionTime:  " + _ExecutionTime);
            } 
        }
        public double? m_ExecutionTime { get { return _ExecutionTime; } }

        public double m_InteractiveTime { get { return _InteractiveTime; } set { _InteractiveTime = value; } }

    }
}
