/*
 * Converts drive positions between 512-byte block counts (LBA) and KB, MB or GB sizes using
 * 1024-based factors, and writes each result through a ref parameter. ChangePositionUnit picks a
 * path from the input unit. LBA input is scaled into the output unit. KB, MB or GB input becomes a
 * block count. Any other unit is copied through unchanged. All arithmetic is Int64 integer
 * division, so fractions are truncated.
 */
using System;

using ADCommonType;
using DiagnosticEvent;
using LogDebug;
using System.Windows.Forms;

public class DrivePositionConverter
{
    /// <summary>
    /// The constructor and finalizer only write log lines; the class holds no state, so one
    /// instance can serve any number of calls.
    /// </summary>
    public DrivePositionConverter()
    {
        Log.i("[HDDPositionConverter] HDDPositionConverter(): constructor.");
    }
    ~DrivePositionConverter()
    {
        Log.i("[HDDPositionConverter] ~HDDPositionConverter(): release .");
    }

    /// <summary>
    /// unitOutput is read only on the LBA path; for KB, MB and GB input the result is a block count
    /// whatever unitOutput says.
    /// </summary>
    public void ChangePositionUnit(ENUM_DRIVE_POSITION_UNIT unitInput, ENUM_DRIVE_POSITION_UNIT unitOutput, Int64 iInput, ref Int64 iOutput)
    {
        try
        {
            switch (unitInput)
            {
                case ENUM_DRIVE_POSITION_UNIT.LBA: // LBA -> unitOutput
                    ChangePositionUnit_LBAtoBytes(unitOutput, iInput, ref iOutput);
                    break;
                case ENUM_DRIVE_POSITION_UNIT.GB:
                    ChangePositionUnit_BytesToLBA(unitInput, iInput, ref iOutput);
                    break;
                case ENUM_DRIVE_POSITION_UNIT.MB:
                    ChangePositionUnit_BytesToLBA(unitInput, iInput, ref iOutput);
                    break;
                case ENUM_DRIVE_POSITION_UNIT.KB:
                    ChangePositionUnit_BytesToLBA(unitInput, iInput, ref iOutput);
                    break;
                default:
                    iOutput = iInput;
                    break;
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the caller sees iOutput as it was
            // before the failing step.
            Log.i("[HDDStorage] ChangePositionUnit(): Exception => " + ex.ToString());
        }
    }

    /// <summary>
    /// Example: 2,097,152 blocks to GB gives 2,097,152 * 512 / 1,073,741,824 = 1; 3 blocks to KB
    /// gives 1536 / 1024 = 1.
    /// </summary>
    public void ChangePositionUnit_LBAtoBytes(ENUM_DRIVE_POSITION_UNIT unitOutput, Int64 iInput, ref Int64 iOutput)
    {
        Int64 iFactor = 0 ;

        switch (unitOutput)
        {
            case ENUM_DRIVE_POSITION_UNIT.GB:
                iFactor = 1024 * 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.MB:
                iFactor = 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.KB:
                iFactor = 1024;
                break;
            default:
                // iFactor stays 0 here, so the guard below skips the division and keeps this copy.
                iOutput = iInput;
                break;
        }

        if (iFactor != 0)
        {
            iOutput = iInput * 512 / iFactor;
        }
    }

    public void ChangePositionUnit_BytesToLBA(ENUM_DRIVE_POSITION_UNIT unitIntput, Int64 iInput, ref Int64 iOutput)
    {
        Int64 iFactor = 0;
        switch (unitIntput)
        {
            case ENUM_DRIVE_POSITION_UNIT.GB:
                iFactor = 1024 * 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.MB:
                iFactor = 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.KB:
                iFactor = 1024;
                break;

            default:
                iOutput = iInput;
                break;
        }

        // Multiplying before dividing keeps precision: 1 MB gives 1,048,576 / 512 = 2048 blocks.
        iOutput = iInput * iFactor / 512; // LBA = 512 bytes
    }

    /// <summary>
    /// Example: 1500 KB to MB gives 1,536,000 / 1,048,576 = 1 after truncation; 3 GB to MB gives
    /// 3072.
    /// </summary>
    public void ChangePositionUnit_BytesToBytes(ENUM_DRIVE_POSITION_UNIT unitIntput, ENUM_DRIVE_POSITION_UNIT unitOutput, Int64 iInput, ref Int64 iOutput)
    {
        Int64 iFactorInput = 0;
        switch (unitIntput)
        {
            case ENUM_DRIVE_POSITION_UNIT.GB:
                iFactorInput = 1024 * 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.MB:
                iFactorInput = 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.KB:
                iFactorInput = 1024;
                break;
            default:
                iOutput = iInput;
                break;
        }

        Int64 iFactorOutput = 0;
        switch (unitOutput)
        {
            case ENUM_DRIVE_POSITION_UNIT.GB:
                iFactorOutput = 1024 * 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.MB:
                iFactorOutput = 1024 * 1024;
                break;
            case ENUM_DRIVE_POSITION_UNIT.KB:
                iFactorOutput = 1024;
                break;
            default:
                iOutput = iInput;
                break;
        }

        // If either unit is unrecognised its factor stays 0, so the input copied by a default case
        // is kept.
        if (iFactorInput != 0 && iFactorOutput != 0)
        {
            iOutput = iInput * iFactorInput / iFactorOutput;
        }
    }
}
