/*
 * Lists running processes through the Windows CE toolhelp snapshot API and ends a process by its
 * ID. GetProcesses walks the snapshot with Process32First and Process32Next and decodes each raw
 * PROCESSENTRY32 buffer into a name, process ID, thread count and base address. Each of these
 * becomes a Process object whose Kill opens that ID with terminate rights and ends it.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    using System;
    using System.Runtime.InteropServices;

    public class Process
    {
        private const Int32 TH32CS_SNAPPROCESS = 2;
        private const Int32 PROCESS_TERMINATE = 0x1;
        private const Int32 INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Managed view of the native PROCESSENTRY32 record, read from and written to a flat byte
        /// array at the fixed offsets below instead of being marshalled as a struct.
        /// </summary>
        private class PROCESSENTRY32
        {
            private const Int32 SizeOffset = 0;
            private const Int32 UsageOffset = 4;
            private const Int32 ProcessIDOffset = 8;
            private const Int32 DefaultHeapIDOffset = 12;
            private const Int32 ModuleIDOffset = 16;
            private const Int32 ThreadsOffset = 20;
            private const Int32 ParentProcessIDOffset = 24;
            private const Int32 PriClassBaseOffset = 28;
            private const Int32 dwFlagsOffset = 32;
            private const Int32 ExeFileOffset = 36;
            private const Int32 MemoryBaseOffset = 556;
            private const Int32 AccessKeyOffset = 560;
            private const Int32 Size = 564;
            private const Int32 MAX_PATH = 260;

            public PROCESSENTRY32() { }

            /// <summary>
            /// Decodes every field from a buffer filled by Process32First or Process32Next, using
            /// the offset constants. Numbers are read with BitConverter and the executable name as
            /// UTF-16 text.
            /// </summary>
            public PROCESSENTRY32(byte[] aData)
            {
                this.dwSize = PROCESSENTRY32.GetUInt(aData, SizeOffset);
                this.cntUsage = PROCESSENTRY32.GetUInt(aData, UsageOffset);
                this.th32ProcessID = PROCESSENTRY32.GetUInt(aData, ProcessIDOffset);
                this.th32DefaultHeapID = PROCESSENTRY32.GetUInt(aData, DefaultHeapIDOffset);
                this.th32ModuleID = PROCESSENTRY32.GetUInt(aData, ModuleIDOffset);
                this.cntThreads = PROCESSENTRY32.GetUInt(aData, ThreadsOffset);
                this.th32ParentProcessID = PROCESSENTRY32.GetUInt(aData, ParentProcessIDOffset);
                this.pcPriClassBase = PROCESSENTRY32.GetUInt(aData, PriClassBaseOffset);
                this.dwFlags = PROCESSENTRY32.GetUInt(aData, dwFlagsOffset);
                this.szExeFile = PROCESSENTRY32.GetString(aData, ExeFileOffset, MAX_PATH);
                this.th32MemoryBase = PROCESSENTRY32.GetUInt(aData, MemoryBaseOffset);
                this.th32AccessKey = PROCESSENTRY32.GetUInt(aData, AccessKeyOffset);
            }

            private static UInt32 GetUInt(byte[] aData, Int32 Offset) { return BitConverter.ToUInt32(aData, Offset); }

            private static void SetUInt(byte[] aData, Int32 Offset, Int32 Value)
            {
                byte[] b = BitConverter.GetBytes(Value);
                Buffer.BlockCopy(b, 0, aData, Offset, b.Length);
            }

            private static UInt16 GetUShort(byte[] aData, Int32 Offset) { return BitConverter.ToUInt16(aData, Offset); }

            private static void SetUShort(byte[] aData, Int32 Offset, Int32 Value)
            {
                byte[] b = BitConverter.GetBytes((Int16)Value);
                Buffer.BlockCopy(b, 0, aData, Offset, b.Length);
            }

            private static String GetString(byte[] aData, Int32 Offset, Int32 Length)
            {
                String b = System.Text.Encoding.Unicode.GetString(aData, Offset, Length);
                return b;
            }

            private static void SetString(byte[] aData, Int32 Offset, String Value)
            {
                byte[] b = System.Text.Encoding.ASCII.GetBytes(Value);
                Buffer.BlockCopy(b, 0, aData, Offset, b.Length);
            }

            /// <summary>
            /// Produces a zeroed buffer of Size bytes with only its size field set, which the
            /// toolhelp enumeration functions require before the first call.
            /// </summary>
            public byte[] ToByteArray()
            {
                byte[] a = new byte[PROCESSENTRY32.Size];
                PROCESSENTRY32.SetUInt(a, SizeOffset, PROCESSENTRY32.Size);
                return a;
            }

            /// <summary>
            /// The decoded name includes trailing characters after the terminating NUL, so only the
            /// part before the first '\0' is returned.
            /// </summary>
            public String Name { get { return this.szExeFile.Substring(0, this.szExeFile.IndexOf('\0')); } }
            public UInt64 PID { get { return this.th32ProcessID; } }
            public UInt64 BaseAddress { get { return this.th32MemoryBase; } }
            public UInt64 ThreadCount { get { return cntThreads; } }

            public UInt32 dwSize;
            public UInt32 cntUsage;
            public UInt32 th32ProcessID;
            public UInt32 th32DefaultHeapID;
            public UInt32 th32ModuleID;
            public UInt32 cntThreads;
            public UInt32 th32ParentProcessID;
            public Int64 pcPriClassBase;
            public UInt32 dwFlags;
            public String szExeFile;
            public UInt32 th32MemoryBase;
            public UInt32 th32AccessKey;
        }

        [DllImport("toolhelp.dll")]
        public static extern IntPtr CreateToolhelp32Snapshot(UInt32 flags, UInt32 processid);

        [DllImport("toolhelp.dll")]
        public static extern Int32 CloseToolhelp32Snapshot(IntPtr handle);

        [DllImport("toolhelp.dll")]
        public static extern Int32 Process32First(IntPtr handle, byte[] pe);
        [DllImport("toolhelp.dll")]
        public static extern Int32 Process32Next(IntPtr handle, byte[] pe);

        [DllImport("coredll.dll")]
        private static extern IntPtr OpenProcess(Int32 flags, Boolean fInherit, Int32 PID);
        [DllImport("coredll.dll")]
        private static extern Boolean TerminateProcess(IntPtr hProcess, UInt32 ExitCode);
        [DllImport("coredll.dll")]
        private static extern Boolean CloseHandle(IntPtr handle);

        private string processName;
        /// <summary>
        /// Holds the process ID taken from the snapshot, wrapped as an IntPtr, rather than a handle
        /// opened by OpenProcess.
        /// </summary>
        private IntPtr handle;
        private Int32 threadCount;
        private Int32 baseAddress;

        public Process() { }

        private Process(IntPtr id, String procname, Int32 threadcount, Int32 baseaddress)
        {
            this.handle = id;
            this.processName = procname;
            this.threadCount = threadcount;
            this.baseAddress = baseaddress;
        }

        public override string ToString()
        {
            return this.processName;
        }

        public Int32 BaseAddress { get { return this.baseAddress; } }
        public Int32 ThreadCount { get { return this.threadCount; } }
        public IntPtr Handle { get { return this.handle; } }
        public System.String ProcessName { get { return this.processName; } }
        public Int32 BaseAddess { get { return this.baseAddress; } }

        /// <summary>
        /// Converts the stored ID back to an integer and opens it with terminate rights. The
        /// temporary handle is always closed after TerminateProcess, and the result of
        /// TerminateProcess is not checked.
        /// </summary>
        public void Kill()
        {
            IntPtr hProc = OpenProcess(PROCESS_TERMINATE, false, (Int32)this.handle);
            if (hProc != (IntPtr)INVALID_HANDLE_VALUE)
            {
                Boolean b = TerminateProcess(hProc, 0);
                CloseHandle(hProc);
            }
        }

        /// <summary>
        /// Returns a snapshot of the processes at the time of the call. It throws if the snapshot
        /// cannot be created or if decoding an entry fails.
        /// </summary>
        public static Process[] GetProcesses()
        {
            System.Collections.ArrayList objArrayList = new System.Collections.ArrayList();
            IntPtr SnapHandle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            if ((Int32)SnapHandle > 0)
            {
                try
                {
                    PROCESSENTRY32 objProcEntry;
                    PROCESSENTRY32 objProcEntryTemp = new PROCESSENTRY32();
                    // One buffer is reused for every entry; each call overwrites it, and it is
                    // decoded at once into a new Process.
                    byte[] objBytes = objProcEntryTemp.ToByteArray();

                    Int32 inStatus = Process32First(SnapHandle, objBytes);
                    // The enumeration functions return 1 while an entry was filled, and any other
                    // value ends the walk.
                    while (inStatus == 1)
                    {
                        objProcEntry = new PROCESSENTRY32(objBytes);
                        Process objProcess = new Process(new IntPtr((Int32)objProcEntry.PID), objProcEntry.Name, (Int32)objProcEntry.ThreadCount, (Int32)objProcEntry.BaseAddress);
                        objArrayList.Add(objProcess);
                        inStatus = Process32Next(SnapHandle, objBytes);
                    }
                }
                catch (Exception objErr)
                {
                    // The error is rethrown with its message only, and the snapshot handle is not
                    // closed on this path.
                    throw new Exception("Exception: " + objErr.Message);
                }
                CloseToolhelp32Snapshot(SnapHandle);
                return (Process[])objArrayList.ToArray(typeof(Process));
            }
            else throw new Exception("Unable to create snapshot");
        }
    }
}
