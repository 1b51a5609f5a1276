/*
 * Stores chat history per session id as a plain-text file of eight-line records separated by blank
 * lines, and reads a window of those records back. Writing serialises HistoryData objects field by
 * field in a fixed order and hands the bytes to ioManager for appending. Reading walks the file
 * line by line, maps each line's position within its record to a field, and counts completed
 * records to pick the requested range. The two sides share only the file name scheme and the field
 * order, so changing either on one side breaks the other.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Utility.History
{
    public partial class HistoryManager
    {
        /// <summary>
        /// Read once when the class is first used, so history files live directly in the
        /// application directory as it was at that time.
        /// </summary>
        private static string _historyPath = ToolsUtility.ApplicationPath;
        public HistoryManager()
        {
        }
        /// <summary>
        /// 读取聊天记录
        /// </summary>
        /// <param name="Sid"></param>
        /// <param name="start">从第n条开始读取</param>
        /// <returns></returns>
        public static ArrayList ReadHistoryInfo(int start, int count, string Sid)
        {
            // Returns null when the session has no history file, but an empty list when the file
            // exists and holds nothing in the requested range, so callers can tell the two apart.
            if (File.Exists(GetFileName(Sid)))
            {
                return ReadFile(start, count, Sid);
            }
            return null;
        }
        /// <summary>
        /// A record is added only when the blank line after it is seen, and indexCount is its
        /// 0-based position. Example: start 2, count 3 adds records 2, 3 and 4, and the blank line
        /// closing record 5 triggers the early return. A record still open at end of file is
        /// dropped.
        /// </summary>
        private static ArrayList ReadFile(int start, int count, string Sid)
        {
            ArrayList arr = new ArrayList();

            using (StreamReader reader = File.OpenText(GetFileName(Sid)))
            {
                string line;
                int indexCount = 0;
                int index = 0;
                HistoryData historyData = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line == "")
                    {
                        index = 0;
                        if (indexCount >= start && indexCount < start + count)
                            arr.Add(historyData);

                        if (indexCount >= start + count)
                        {
                            return arr;
                        }

                        indexCount++;
                        continue;
                    }

                    // index counts lines inside the current record: 0 date, 1 time, 2 type, 3
                    // sender, 4 receiver, 5 message, 6 and 7 extras; any further lines before the
                    // blank are ignored.
                    if (index == 0)
                    {
                        historyData = new HistoryData();
                        // The date line must come first, because GetTime adds hours, minutes and
                        // seconds onto the date set here.
                        GetDate(line, historyData);
                    }
                    else if (index == 1)
                    {
                        CheckUpHistoryData(historyData);
                        GetTime(line, historyData);
                    }
                    else if (index == 2)
                        historyData._MessageType = GetMessageType(line);
                    else if (index == 3)
                        historyData.FromName = line;
                    else if (index == 4)
                        historyData.ToName = line;
                    else if (index == 5)
                        historyData.Message = line;
                    else if (index == 6)
                        historyData.Extra01 = line;
                    else if (index == 7)
                        historyData.Extra02 = line;

                    index++;

                }

                reader.Close();
            }
            return arr;
        }

        static void CheckUpHistoryData(HistoryData hd)
        {
            if (hd == null)
                hd = new HistoryData();
        }

        /// <summary>
        /// Inverse of GetMessageTypeIntString: "0" to "3" map to the four named types, and any
        /// other text, including "4", falls to Sysmtem.
        /// </summary>
        static HistoryMessageType GetMessageType(string input)
        {
            if (input == "0")
                return HistoryMessageType.Message;
            else if (input == "1")
                return HistoryMessageType.Sms;
            else if (input == "2")
                return HistoryMessageType.FileTransport;
            else if (input == "3")
                return HistoryMessageType.IVR;
            else
                return HistoryMessageType.Sysmtem;
        }
        /// <summary>
        /// Parses with the current culture, matching ToShortDateString in the writer; if parsing
        /// fails the error is swallowed and _SentTime keeps its prior value.
        /// </summary>
        static void GetDate(string input, HistoryData hd)
        {
            try
            {
                hd._SentTime = DateTime.Parse(input).Date;
            }
            catch
            {

            }
        }
        static void GetTime(string input, HistoryData hd)
        {
            string Tstr = input;
            // TimeOfDay is written as hh:mm:ss, possibly with a fraction. For "14:05:09.5" this
            // adds 14 hours, 5 minutes and 9 seconds and drops the part after the dot. A parse
            // failure midway keeps the parts already added.
            string[] t = Tstr.Split(new char[] { ':' });
            try
            {
                if (t.Length >= 3)
                {
                    hd._SentTime = hd._SentTime.AddHours(int.Parse(t[0]));
                    hd._SentTime = hd._SentTime.AddMinutes(int.Parse(t[1]));
                    hd._SentTime = hd._SentTime.AddSeconds(int.Parse(t[2].Split('.')[0]));
                }
                else
                {
                    hd._SentTime.AddHours(0);
                    hd._SentTime.AddMinutes(0);
                    hd._SentTime.AddSeconds(0);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// indexCount is how many leading entries of the list were already saved, and only later
        /// entries are written. Example: five entries with indexCount 3 writes entries 3 and 4. A
        /// null or empty list or session id writes nothing.
        /// </summary>
        public static void WriterHistory(ArrayList recordHistoryData, string Sid, int indexCount)
        {
            if (recordHistoryData == null || recordHistoryData.Count == 0 || Sid == null || Sid == "")
                return;
            // Every append already ends with the empty line that closes its last record, so the
            // first new record needs no leading line break.
            string getString = GetHistoryString(recordHistoryData, indexCount, false);
            ToolsUtility.ioManager.AppendInfoToFile(GetFileName(Sid), Encoding.UTF8.GetBytes(getString));
        }

        static string GetFileName(string sid)
        {
            // One file per session, named "<sid>.txt" in _historyPath, with the sid used as-is.
            return Path.Combine(_historyPath,
                             String.Format("{0}.txt", sid));
        }

        static string GetHistoryString(ArrayList recordHistoryData, int indexCount, bool fileExists)
        {
            StringBuilder str = new StringBuilder();
            int index = 0;
            foreach (HistoryData hd in recordHistoryData)
            {
                if (index >= indexCount)
                {
                    // Every record after the first in this batch is preceded by a line break,
                    // which together with the CRLF after its last field leaves a blank separator
                    // line.
                    if (fileExists)
                        str.Append("\r\n");
                    else
                        fileExists = true;

                    str.Append(hd._SentTime.Date.ToShortDateString());
                    str.Append("\r\n");
                    str.Append(hd._SentTime.TimeOfDay.ToString());
                    str.Append("\r\n");
                    str.Append(GetMessageTypeIntString(hd._MessageType));

                    str.Append("\r\n");
                    str.Append(hd.FromName);

                    str.Append("\r\n");
                    str.Append(hd.ToName);

                    str.Append("\r\n");
                    // Names, message and extras must not contain line breaks, because the reader
                    // assigns fields by line position and a blank line ends the record.
                    str.Append(hd.Message);

                    str.Append("\r\n");
                    // Empty or null extras are written as a single backslash so the line is never
                    // blank, since a blank line would end the record early; the reader keeps the
                    // backslash as the field's value.
                    str.Append(hd.Extra01 != "" && hd.Extra01 != null ? hd.Extra01 : "\\");

                    str.Append("\r\n");
                    str.Append(hd.Extra02 != "" && hd.Extra02 != null ? hd.Extra02 : "\\");

                    str.Append("\r\n");
                }
                index++;
            }
            return str.ToString();
        }

        static string GetMessageTypeIntString(HistoryMessageType type)
        {
            switch (type)
            {
                case HistoryMessageType.Message:
                    return "0";
                case HistoryMessageType.Sms:
                    return "1";
                case HistoryMessageType.FileTransport:
                    return "2";
                case HistoryMessageType.IVR:
                    return "3";
                case HistoryMessageType.Sysmtem:
                default:
                    return "4";
            }
        }


        public static void DeleteHistoryInfo(string sid)
        {
            try
            {
                if (File.Exists(GetFileName(sid)))
                    File.Delete(GetFileName(sid));
            }
            catch (IOException)
            {

            }
        }
    }
}
