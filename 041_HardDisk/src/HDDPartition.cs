/*
 * Holds one partition's letter, an external process with start and done flags, and a result code
 * starting at -1.
 */
using System;

namespace HardDisk
{
    public class HDDPartition
    {
        public System.Diagnostics.Process m_BSProcess = null;
        public Boolean m_IsBSStart = false;
        public Boolean m_IsBSDone = false;

        public String m_PartitionLetter = String.Empty;
        public Int32 m_Result = -1;

        public HDDPartition(string letter)
        {
            m_PartitionLetter = letter;
        }

    }
}
