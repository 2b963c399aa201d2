/*
 * Converts disk positions between sector counts (LBA, taken as 512 bytes each) and KB, MB or GB
 * sizes built from powers of 1024. ChangePositionUnit picks the direction from the input unit and
 * hands off to one of two helpers. A third helper converts between two size units directly. All
 * results come back through a ref parameter and use truncating Int64 arithmetic.
 */
using System;
using LogDebug;

namespace HardDisk
{
    public class HDDPositionConverter
    {
        public HDDPositionConverter()
        {
            LogDebug.Log.i("[HDDPositionConverter] HDDPositionConverter(): constructor.");
        }
        /// <summary>
        /// The finalizer only logs. It runs whenever the garbage collector collects the object, not
        /// at a fixed point.
        /// </summary>
        ~HDDPositionConverter()
        {
            LogDebug.Log.i("[HDDPositionConverter] ~HDDPositionConverter(): release .");
        }

        /// <summary>
        /// An LBA input becomes a KB/MB/GB value in unitOutput. A KB/MB/GB input always becomes a
        /// sector count, whatever unitOutput says. Any other unit is copied unchanged.
        /// </summary>
        public void ChangePositionUnit(ENUM_HDD_POSITION_UNIT unitInput, ENUM_HDD_POSITION_UNIT unitOutput, Int64 iInput, ref Int64 iOutput)
        {
            try
            {
                switch (unitInput)
                {
                    case ENUM_HDD_POSITION_UNIT.LBA:
                        ChangePositionUnit_LBAtoBytes(unitOutput, iInput, ref iOutput);
                        break;
                    case ENUM_HDD_POSITION_UNIT.GB:
                    case ENUM_HDD_POSITION_UNIT.MB:
                    case ENUM_HDD_POSITION_UNIT.KB:
                        ChangePositionUnit_BytesToLBA(unitInput, iInput, ref iOutput);
                        break;
                    default:
                        iOutput = iInput;
                        break;
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown, iOutput keeps whatever value the caller passed in.
                LogDebug.Log.i("[HDDStorage] ChangePositionUnit(): Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// Multiplies sectors by 512 to get bytes, then divides by the unit size, truncating. For
        /// example, 2048 sectors to MB gives 2048*512/1048576 = 1, while 2047 sectors gives 0.
        /// </summary>
        public void ChangePositionUnit_LBAtoBytes(ENUM_HDD_POSITION_UNIT unitOutput, Int64 iInput, ref Int64 iOutput)
        {
            Int64 iDivider = 0;
            switch (unitOutput)
            {
                case ENUM_HDD_POSITION_UNIT.GB:
                    iDivider = (long)1024 * 1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.MB:
                    iDivider = (long)1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.KB:
                    iDivider = (long)1024;
                    break;
                // An unknown output unit leaves iDivider at 0, so the division below is skipped
                // and the input is passed through.
                default:
                    iOutput = iInput;
                    break;
            }

            if (iDivider != 0)
            {
                iOutput = iInput * 512 / iDivider;
            }
        }

        /// <summary>
        /// Does the reverse of the LBA helper, but the unit here describes the input. For example,
        /// 1 GB becomes 1*1073741824/512 = 2097152 sectors.
        /// </summary>
        public void ChangePositionUnit_BytesToLBA(ENUM_HDD_POSITION_UNIT unitIntput, Int64 iInput, ref Int64 iOutput)
        {
            Int64 iDivider = 0;
            switch (unitIntput)
            {
                case ENUM_HDD_POSITION_UNIT.GB:
                    iDivider = (long)1024 * 1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.MB:
                    iDivider = (long)1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.KB:
                    iDivider = (long)1024;
                    break;
                default:
                    iOutput = iInput;
                    break;
            }

            if (iDivider != 0)
            {
                // The multiply comes before the divide, so whole KB values convert exactly: 3 KB
                // gives 3*1024/512 = 6 sectors.
                iOutput = (iInput * iDivider / 512);
            }
        }


        /// <summary>
        /// Scales between two size units without passing through sectors. For example, 2 GB to MB
        /// gives 2*1073741824/1048576 = 2048, and 1536 KB to MB truncates to 1. ChangePositionUnit
        /// does not call this method.
        /// </summary>
        public void ChangePositionUnit_BytesToBytes(ENUM_HDD_POSITION_UNIT unitIntput, ENUM_HDD_POSITION_UNIT unitOutput, Int64 iInput, ref Int64 iOutput)
        {
            Int64 iDividerInput = 0;
            Int64 iDividerOutput = 0;
            switch (unitIntput)
            {
                case ENUM_HDD_POSITION_UNIT.GB:
                    iDividerInput = (long)1024 * 1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.MB:
                    iDividerInput = (long)1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.KB:
                    iDividerInput = (long)1024;
                    break;
                default:
                    iOutput = iInput;
                    break;
            }

            switch (unitOutput)
            {
                case ENUM_HDD_POSITION_UNIT.GB:
                    iDividerOutput = (long)1024 * 1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.MB:
                    iDividerOutput = (long)1024 * 1024;
                    break;
                case ENUM_HDD_POSITION_UNIT.KB:
                    iDividerOutput = (long)1024;
                    break;
                default:
                    iOutput = iInput;
                    break;
            }

            // The conversion needs both units to be recognised. If either is unknown, a default
            // branch above has already copied the input to iOutput.
            if (iDividerInput != 0 && iDividerOutput != 0)
            {
                iOutput = iInput * iDividerInput / iDividerOutput;
            }
        }
    }
}
