/*
 * Samples system-wide processor, committed-memory and logical-disk percentages through Windows
 * performance counters. The latest readings are cached in a single instance that is created on
 * first use. Callers call updateValue to take a sample and then read the cached values through the
 * getters; DetectIdle does this once per idle timer tick. The getters return 0 until the first
 * update.
 */
using System;
using System.Diagnostics;

namespace MonitorControlLib
{
    public class CPUMemoryUsage
    {
        private PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        private PerformanceCounter ramCounter = new PerformanceCounter("Memory", "% Committed Bytes In Use");

        private PerformanceCounter diskCounter = new PerformanceCounter(
                                                "LogicalDisk",
                                                 "% Disk Time",
                                                "_Total");

        private float _cpu = 0;
        private float _ram = 0;
        private float _ramAva = 0;
        private float _disk = 0;

        private static CPUMemoryUsage _instance;
        public static CPUMemoryUsage Inst
        {
            get
            {
                if (_instance == null)
                    _instance = new CPUMemoryUsage();
                return _instance;
            }
        }
        

        private CPUMemoryUsage()
        {

        }

        public void updateValue()
        {
            // For the processor and disk counters, the first call after creation yields 0, because
            // these rates are computed between two successive samples.
            _cpu = cpuCounter.NextValue();
            _ram = ramCounter.NextValue();
            _disk = diskCounter.NextValue();
        }

        public float getCurrentCpuUsage() 
        {
            return _cpu;
        }

        public float getCurrentRamUsage()
        {
            return _ram;

        }

        public float getCurrentDiskUsage()
        {
            return _disk;
        }

    }
}
