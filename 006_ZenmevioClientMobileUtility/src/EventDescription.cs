/*
 * Turns a numeric status code into a description text. The lookup table is built on the first
 * GetDescription call and then kept in a public static Hashtable. Its keys are the codes' decimal
 * strings and its values are texts from the ErrorCode string table. A code with no entry gets a
 * fixed Chinese fallback text instead of an exception.
 */
using System.Collections;
using Zenmevio.Client.Mobile.Utility.StringTable;

namespace Zenmevio.Client.Mobile.Utility
{
    public class EventDescription
    {
        /// <summary>
        /// Keys are strings, so callers that read it directly must index with "4002", not 4002. It
        /// is public, so if it is assigned before the first lookup, LoadErrorCodeList never runs.
        /// </summary>
        public static Hashtable ErrorCodeList;
        /// <summary>
        /// Example: 4002 becomes the key "4002" and returns the ErrorCode.Error4002 text. 4001 has
        /// no key, so it returns the fallback text.
        /// </summary>
        public static string GetDescription(int statusCode)
        {
            // The first call builds the table, and later calls reuse it.
            if (ErrorCodeList == null) LoadErrorCodeList();
            // The Hashtable indexer returns null for a missing key instead of throwing. "as
            // string" also gives null if the stored value is not a string.
            string description = ErrorCodeList[statusCode.ToString()] as string;
            // Also covers an entry that exists but whose text is null.
            if (description == null) description = "未知错误";
            return description;
        }

        /// <summary>
        /// Adds 48 fixed codes. Hashtable.Add throws ArgumentException on a repeated key, so each
        /// code may appear only once here.
        /// </summary>
        private static void LoadErrorCodeList()
        {
            // A fresh table replaces any earlier one, so a rebuild never meets keys that already
            // exist.
            ErrorCodeList = new Hashtable();
            ErrorCodeList.Add("4000", StringTable.StringTable.ErrorCode.Error4000);
            ErrorCodeList.Add("4002", StringTable.StringTable.ErrorCode.Error4002);
            ErrorCodeList.Add("4004", StringTable.StringTable.ErrorCode.Error4004);
            ErrorCodeList.Add("4006", StringTable.StringTable.ErrorCode.Error4006);
            ErrorCodeList.Add("4008", StringTable.StringTable.ErrorCode.Error4008);
            ErrorCodeList.Add("4010", StringTable.StringTable.ErrorCode.Error4010);
            ErrorCodeList.Add("4012", StringTable.StringTable.ErrorCode.Error4012);
            ErrorCodeList.Add("4014", StringTable.StringTable.ErrorCode.Error4014);
            ErrorCodeList.Add("4016", StringTable.StringTable.ErrorCode.Error4016);
            ErrorCodeList.Add("4018", StringTable.StringTable.ErrorCode.Error4018);
            ErrorCodeList.Add("4019", StringTable.StringTable.ErrorCode.Error4019);
            ErrorCodeList.Add("4020", StringTable.StringTable.ErrorCode.Error4020);
            ErrorCodeList.Add("4022", StringTable.StringTable.ErrorCode.Error4022);
            ErrorCodeList.Add("4024", StringTable.StringTable.ErrorCode.Error4024);
            ErrorCodeList.Add("4026", StringTable.StringTable.ErrorCode.Error4026);
            ErrorCodeList.Add("4028", StringTable.StringTable.ErrorCode.Error4028);
            ErrorCodeList.Add("4032", StringTable.StringTable.ErrorCode.Error4032);
            ErrorCodeList.Add("4100", StringTable.StringTable.ErrorCode.Error4100);
            ErrorCodeList.Add("4102", StringTable.StringTable.ErrorCode.Error4102);
            ErrorCodeList.Add("4104", StringTable.StringTable.ErrorCode.Error4104);
            ErrorCodeList.Add("4106", StringTable.StringTable.ErrorCode.Error4106);
            ErrorCodeList.Add("4108", StringTable.StringTable.ErrorCode.Error4108);
            ErrorCodeList.Add("4110", StringTable.StringTable.ErrorCode.Error4110);
            ErrorCodeList.Add("4112", StringTable.StringTable.ErrorCode.Error4112);
            ErrorCodeList.Add("4114", StringTable.StringTable.ErrorCode.Error4114);
            ErrorCodeList.Add("4200", StringTable.StringTable.ErrorCode.Error4200);
            ErrorCodeList.Add("4202", StringTable.StringTable.ErrorCode.Error4202);
            ErrorCodeList.Add("4204", StringTable.StringTable.ErrorCode.Error4204);
            ErrorCodeList.Add("4206", StringTable.StringTable.ErrorCode.Error4206);
            ErrorCodeList.Add("4208", StringTable.StringTable.ErrorCode.Error4208);
            ErrorCodeList.Add("4210", StringTable.StringTable.ErrorCode.Error4210);
            ErrorCodeList.Add("4212", StringTable.StringTable.ErrorCode.Error4212);
            ErrorCodeList.Add("4214", StringTable.StringTable.ErrorCode.Error4214);
            ErrorCodeList.Add("4300", StringTable.StringTable.ErrorCode.Error4300);
            ErrorCodeList.Add("4302", StringTable.StringTable.ErrorCode.Error4302);
            ErrorCodeList.Add("4304", StringTable.StringTable.ErrorCode.Error4304);
            ErrorCodeList.Add("4306", StringTable.StringTable.ErrorCode.Error4306);
            ErrorCodeList.Add("4308", StringTable.StringTable.ErrorCode.Error4308);
            ErrorCodeList.Add("4310", StringTable.StringTable.ErrorCode.Error4310);
            ErrorCodeList.Add("4312", StringTable.StringTable.ErrorCode.Error4312);
            ErrorCodeList.Add("4314", StringTable.StringTable.ErrorCode.Error4314);
            ErrorCodeList.Add("4316", StringTable.StringTable.ErrorCode.Error4316);
            ErrorCodeList.Add("4318", StringTable.StringTable.ErrorCode.Error4318);
            ErrorCodeList.Add("4320", StringTable.StringTable.ErrorCode.Error4320);
            ErrorCodeList.Add("4322", StringTable.StringTable.ErrorCode.Error4322);
            ErrorCodeList.Add("4324", StringTable.StringTable.ErrorCode.Error4324);
            ErrorCodeList.Add("4326", StringTable.StringTable.ErrorCode.Error4326);
            ErrorCodeList.Add("4328", StringTable.StringTable.ErrorCode.Error4328);



        }
    }
}
