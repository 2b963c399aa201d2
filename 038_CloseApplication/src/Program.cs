/*
 * Sends one fixed command to a local named pipe server: Main fills a NAMEDPIPE_COMMAND,
 * StructToBytes copies its raw memory layout into a byte array, and those bytes are written to the
 * pipe named CareCenter. State and Data stay zero.
 */
using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;



namespace CloseApplication
{
    class Program
    {
        /// <summary>
        /// Sequential layout keeps the three ints in declared order, 12 bytes in all, matching what
        /// the pipe reader unpacks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NAMEDPIPE_COMMAND
        {
            public int Command;	// Command
            public int State; // 0 入队 1 出队 2 提交
            public int Data;	//参数 1
        };

        internal static byte[] StructToBytes(object structObj)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(structObj);
            //创建byte数组
            byte[] bytes = new byte[size];
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间
            try
            {
                Marshal.StructureToPtr(structObj, structPtr, false);
                //将内存空间转换为byte数组
                Marshal.Copy(structPtr, bytes, 0, size);
                //返回byte数组
                return bytes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Frees the unmanaged buffer whether copying succeeded or threw.
                Marshal.FreeHGlobal(structPtr);
            }
        }
        static void Main(string[] args)
        {
            NAMEDPIPE_COMMAND command = new NAMEDPIPE_COMMAND();
            NamedPipeClientStream pipeClient =
                        new NamedPipeClientStream(".", "CareCenter", PipeDirection.Out, PipeOptions.Asynchronous);
            // unchecked lets a hex constant above int.MaxValue be stored as its negative bit
            // pattern.
            command.Command = unchecked((int)0xfffffbff);
            byte[] bytes = StructToBytes(command);
            try
            {
                // Waits up to 1000 ms for the server; a timeout or write error is swallowed and
                // the program simply exits.
                pipeClient.Connect(1000);
                pipeClient.Write(bytes, 0, bytes.Length);
            }
            catch
            {
            }
        }
    }
}
