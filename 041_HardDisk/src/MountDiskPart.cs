/*
 * Finds the volumes on a chosen disk that lack a drive letter, then assigns or removes letters for
 * them by running diskpart.exe with a script file. Each step copies a template script from the
 * working directory, puts the disk or volume number into it, and writes it to one shared script
 * file. CreateDiskPartProcess then runs diskpart on that file and blocks until it exits. Output
 * lines are parsed into m_list_vol only while m_stage is GETVOLS, and the exit handler stores the
 * exit code in m_returnCode, which each caller checks after the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace HardDisk
{
    class MountDiskPart
    {
        /// <summary>
        /// Replaced for every diskpart run; the exit handler reads its exit code and then closes
        /// it.
        /// </summary>
        Process m_DISKParProcess;
        /// <summary>
        /// Set after Start, and cleared by the exit handler, which ignores any exit event raised
        /// while it is false.
        /// </summary>
        bool m_IsDiskPartStart;
        /// <summary>
        /// Tells the output handler whether to parse volume rows, and tells the exit handler which
        /// message to log.
        /// </summary>
        ENUM_DskPartMountStage m_stage;
        /// <summary>
        /// Volume numbers, as text, collected from the listing; they are the targets of both assign
        /// and remove.
        /// </summary>
        private List<String> m_list_vol = new List<String>();
        /// <summary>
        /// Exit code of the last diskpart run, or -1 when the disk index was rejected before any
        /// run.
        /// </summary>
        private int m_returnCode;
        private string m_diskidx = "";
        private string m_volidx = "";
        /// <summary>
        /// Turns true after the listing's dashed separator line, so the header rows above it are
        /// never parsed as volumes.
        /// </summary>
        private bool m_haslist = false;
        
        public ENUM_FUNC_RETURN Mount(string strDiskidx )
        {
            // A non-empty list means letters were already assigned; the same disk index is left as
            // is, while a new index removes the old letters, then lists and assigns the new
            // disk's volumes.
            if( m_list_vol.Count > 0)
            {
                //check whether the mount disk idx is as same as last one
                if (m_diskidx != strDiskidx)
                {
                    // Letters are removed using the old list before it is cleared, so the old
                    // disk's volumes are released before the new ones are listed.
                    if (DisMount() != ENUM_FUNC_RETURN.OK)
                    {
                        return ENUM_FUNC_RETURN.ERROR;
                    }
                    m_list_vol.Clear();
                    GetUnassignedVols(strDiskidx);
                    if (m_returnCode != 0)
                    {
                        return ENUM_FUNC_RETURN.ERROR;
                    }
                    m_diskidx = strDiskidx;
                    return MountPartitions();
                }
            }else
            {
                GetUnassignedVols(strDiskidx);
                if(m_returnCode != 0)
                {
                    return ENUM_FUNC_RETURN.ERROR;
                }
                m_diskidx = strDiskidx;
                return MountPartitions();
            }

            // Reached only when the list is non-empty and the index matches the last one, so no
            // diskpart run happens.
            return ENUM_FUNC_RETURN.OK;
        }

        /// <summary>
        /// Stops at the first volume that fails and leaves m_list_vol unchanged, so a later Mount
        /// with a new index walks the same list again.
        /// </summary>
        public ENUM_FUNC_RETURN DisMount()
        {
            int i = 0;
            String strVol = "";
            LogDebug.Log.t("Now we have "+ m_list_vol.Count + "volumes for dismount");
            for (i = 0; i < m_list_vol.Count; i++)
            {
                strVol = m_list_vol[i];
                LogDebug.Log.t("Now the volume " + strVol + " will be dismounted");
                RemoveDriveLetter(strVol);
                if (m_returnCode != 0)
                {
                    LogDebug.Log.t("Dismount the volume " + strVol + " fail.");
                    return ENUM_FUNC_RETURN.ERROR;
                }
            }
            return ENUM_FUNC_RETURN.OK;
        }

        /// <summary>
        /// With an empty list nothing runs, the final log shows an empty volume, and OK is
        /// returned.
        /// </summary>
        ENUM_FUNC_RETURN MountPartitions()
        {
            int i = 0;
            String strVol = "";
            LogDebug.Log.t("Now we have " + m_list_vol.Count + "volumes for mount");
            for (i = 0; i < m_list_vol.Count; i++)
            {
                strVol = m_list_vol[i];
                LogDebug.Log.t("Now the volume " + strVol + " will be mounted");
                AssignDriveLetter(strVol);
                if (m_returnCode != 0)
                {
                    LogDebug.Log.t("Mount the volume " + strVol + " fail.");
                    return ENUM_FUNC_RETURN.ERROR;
                }
            }
            LogDebug.Log.t("Successfully mount the volume " + strVol );
            return ENUM_FUNC_RETURN.OK;
        }

        void GetUnassignedVols(string strDiskidx)
        {
            m_stage = ENUM_DskPartMountStage.GETVOLS;
            // Only all-digit indexes are allowed into the script; "3" passes, while "" or "3a"
            // sets -1 without starting diskpart.
            if (string.IsNullOrEmpty(strDiskidx) || !strDiskidx.All(char.IsDigit))
            {
                m_returnCode = -1;
                LogDebug.Log.e("[HDD-Mount disk partition]Invalid disk index");
                return;
            }
            string dir = System.IO.Directory.GetCurrentDirectory();
            string iniContent = System.IO.File.ReadAllText(dir + "\\ADSTPartitionScript_getvol.txt");
            // Every "disk 0" in the template becomes the requested index, e.g. "disk 3" for "3".
            string strScript = iniContent.Replace("disk 0", "disk " + strDiskidx);
            // The shared script file must be written before the process starts, because the /s
            // argument names it by a path relative to the working directory.
            System.IO.File.WriteAllText(dir + "\\ADSTPartitionScript_use.txt", strScript);
            CreateDiskPartProcess();
        }

        void AssignDriveLetter(string strIdx)
        {
            m_volidx = strIdx;
            m_stage = ENUM_DskPartMountStage.ASSIGN;
            LogDebug.Log.t("[HDD-Mount disk partition]Now assign a letter to volume " + strIdx);
            string dir = System.IO.Directory.GetCurrentDirectory();
            string iniContent = System.IO.File.ReadAllText(dir + "\\ADSTPartitionScript_mount.txt");
            // Same substitution as for disks: with strIdx "5", "vol 0" becomes "vol 5".
            string strScript = iniContent.Replace("vol 0", "vol " + strIdx);
            System.IO.File.WriteAllText(dir + "\\ADSTPartitionScript_use.txt", strScript);
            CreateDiskPartProcess();
        }

        void RemoveDriveLetter(string strIdx)
        {
            m_volidx = strIdx;
            m_stage = ENUM_DskPartMountStage.REMOVE;
            LogDebug.Log.t("[HDD-Mount disk partition]Now remove a letter to volume " + strIdx);
            string dir = System.IO.Directory.GetCurrentDirectory();
            string iniContent = System.IO.File.ReadAllText(dir + "\\ADSTPartitionScript_dismount.txt");
            // Uses the dismount template but writes the same shared script file that the other
            // steps overwrite.
            string strScript = iniContent.Replace("vol 0", "vol " + strIdx);
            System.IO.File.WriteAllText(dir + "\\ADSTPartitionScript_use.txt", strScript);
            CreateDiskPartProcess();
        }

        void CreateDiskPartProcess()
        {         
            m_DISKParProcess = new System.Diagnostics.Process();

            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();

            // UseShellExecute must be false so the output can be redirected.
            psi.FileName = "diskpart.exe";
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.Arguments = "/s ADSTPartitionScript_use.txt";

            m_DISKParProcess.StartInfo = psi;
            m_DISKParProcess.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(P_OutputDataReceived);
            m_DISKParProcess.EnableRaisingEvents = true;
            m_DISKParProcess.Exited += new System.EventHandler(P_DiskPartExited);
            m_DISKParProcess.Start();
            m_IsDiskPartStart = true;
            // Output is read line by line on event threads, so SplitVolInfoRow fills m_list_vol
            // while WaitForExit blocks this call.
            m_DISKParProcess.BeginOutputReadLine();
            m_DISKParProcess.WaitForExit();
        }

        void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null line marks the end of the output stream.
            if (e.Data == null)
                return;
            string strOut = e.Data;

            if (strOut.Length > 0)
            {
                //Get Vol list
                if(m_stage == ENUM_DskPartMountStage.GETVOLS)
                {
                    // Only rows after the dashed line are table rows.
                    if (strOut.TrimStart().StartsWith("---"))
                    {
                        m_haslist = true;
                    }else if(m_haslist && strOut.Length>0)
                    {
                        SplitVolInfoRow(strOut);
                    }
                }
                LogDebug.Log.t("[HDD-Mount disk partition] Diskpart: " + strOut);
            }
            
        }

        void SplitVolInfoRow(string str_info)
        {
            // The row is split into words, so multi-space column padding collapses.
            string[] outsub = str_info.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            bool hasnofsfound = false;
            string fs = "";

            // A row like "Volume 3 NTFS Partition 100 GB Healthy" gives 7 words: words[1] is "3",
            // and words[2], "NTFS", has more than one character, which means no single-letter
            // drive column is present.
            if (outsub.GetLength(0) >= 6)
            {
                if (outsub[2] != null && outsub[2].Length>1)
                {
                    //we should search the row reversely as the no name 'Partition' MUST belong to ' drive'
                    for (int i =  outsub.GetLength(0) - 1;i>1;i--)
                    {
                        if (outsub[i].ToLowerInvariant() == "partition")
                        {
                            // Only NTFS or FAT32 volumes of type Partition are taken; in the
                            // example above, "Partition" at index 3 follows "NTFS", so "3" is
                            // added.
                            if ((outsub[i-1].ToLowerInvariant() == "ntfs")
                                || (outsub[i - 1].ToLowerInvariant() == "fat32")
                               )
                            {
                                hasnofsfound = true;
                                fs = outsub[i - 1]; 
                            }
                        }
                    }

                    if (hasnofsfound)
                    {
                        m_list_vol.Add(outsub[1]);
                        LogDebug.Log.t("[HDD-Mount disk partition]Found Vol " + outsub[1] + "(File System: "+fs+") has not been assigned!");
                    }
                 }
            }
        }

        void P_DiskPartExited(object sender, EventArgs e)
        {
            string strMsg = "";
            if (!m_IsDiskPartStart)
                return;
            // The exit code is read before Close, because Close releases the process's resources.
            m_returnCode = m_DISKParProcess.ExitCode;
            if (m_returnCode != 0)
            {
                if (m_stage == ENUM_DskPartMountStage.GETVOLS)
                {
                    strMsg = "Can not get the volumes of the disk, error code = " + m_returnCode;
                }
                else if (m_stage == ENUM_DskPartMountStage.ASSIGN)
                {
                    strMsg = "Can not assign the drive letter to volume " +m_volidx+", error code = " + m_returnCode;
                }
                else if (m_stage == ENUM_DskPartMountStage.REMOVE)
                {
                    strMsg = "Can not remove the drive letter to volume " + m_volidx + ", error code = " + m_returnCode;
                }
                LogDebug.Log.e("[HDD-Mount disk partition]" + strMsg);
            }
            else
            {
                if (m_stage == ENUM_DskPartMountStage.GETVOLS)
                {
                    strMsg = "Successfully get the volumes of the disk";
                }
                else if (m_stage == ENUM_DskPartMountStage.ASSIGN)
                {
                    strMsg = "Successfully assign the drive letter to volume " + m_volidx;
                }
                else if (m_stage == ENUM_DskPartMountStage.REMOVE)
                {
                    strMsg = "Successfully remove the drive letter to volume " + m_volidx;
                }
                LogDebug.Log.t("[HDD-Mount disk partition]" + strMsg);
            }
            m_DISKParProcess.Close();
            // Reset so that a stray exit event after this point is ignored.
            m_IsDiskPartStart = false;
        }

        public void Test()
        {
            Mount("0");
            // Keeps the letters assigned for ten seconds before they are removed again.
            Thread.Sleep(10000);
            DisMount();
        }

    }
}
