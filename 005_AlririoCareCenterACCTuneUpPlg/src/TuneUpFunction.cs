/*
 * Names the tune-up functions as enum values, ending with None.
 */
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public enum TuneUpFunction {CleanDisk, StartupPerf, JunkFile, None}
}
