/*
 * Argument objects that carry a target path and the bytes to write into the IOManager write
 * methods, which receive them as object and cast them back; the history variant adds a second
 * path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Zenmevio.Client.Mobile.Utility.ZenmevioUtil;

namespace Zenmevio.Client.Mobile.Utility{
    /// <summary>
    /// 给ioManager的方法带的参数
    /// </summary>
    internal class WriteFileArgs{
        public string Path;
        public byte[] Buffer;

        public WriteFileArgs(){}

        public WriteFileArgs(String pPath, byte[] pBuffer){
            Path = pPath;
            Buffer = pBuffer;
        }
    }

    internal class WriteHistoryArgs : WriteFileArgs{
        public string tempPath;
        public WriteHistoryArgs(String sourceFileName, byte[] pBuffer, string tempfileName)
            : base(sourceFileName, pBuffer){
            tempPath = tempfileName;
        }
    }
}
