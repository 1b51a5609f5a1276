/*
 * Holds a single date and derives two things from it: a constellation name and a twelve-year
 * animal character. Both constructors keep only the date part, and the default constructor uses
 * today. GetConstellationName calls GetConstellation, which packs month and day into month*100+day
 * and matches that number against fixed ranges to get an index 0–11 into ConstellationName.
 * GetLunarAnimal ignores the stored date and works only from the year it is given.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    using System;

    public class CNCalendar //日期
    {
        private const ushort START_YEAR = 1901;
        private const ushort END_YEAR = 2050;

        private DateTime m_Date;

        public DateTime Date
        {
            get { return m_Date; }
            set { m_Date = value; }
        }

        string[] ConstellationName = { "白羊座", "金牛座", "双子座", "巨蟹座", "狮子座", "处女座", "天秤座", "天蝎座", "射手座", "摩羯座", 
		                               "水瓶座","双鱼座"};
        public CNCalendar()
        {
            Date = System.DateTime.Today;
        }

        public CNCalendar(DateTime dt)
        {
            // dt.Date drops the time of day, so two inputs on the same calendar day give the same
            // results.
            Date = dt.Date;
        }

        private int GetConstellation()
        {
            int y = m_Date.Year,
                m = m_Date.Month,
                d = m_Date.Day;
            int dTmp;

            // Example: 25 March gives 3*100+25 = 325. That falls in 321–419, so the method returns
            // 0, the first entry of ConstellationName.
            dTmp = m * 100 + d;
            if (dTmp >= 321 && dTmp <= 419) return 0;
            if (dTmp >= 420 && dTmp <= 520) return 1;
            if (dTmp >= 521 && dTmp <= 620) return 2;
            if (dTmp >= 621 && dTmp <= 722) return 3;
            if (dTmp >= 723 && dTmp <= 822) return 4;
            if (dTmp >= 823 && dTmp <= 922) return 5;
            if (dTmp >= 923 && dTmp <= 1022) return 6;
            if (dTmp >= 1023 && dTmp <= 1121) return 7;
            if (dTmp >= 1122 && dTmp <= 1221) return 8;
            // This range wraps over the year end, which is why it uses || instead of &&: 1231 (31
            // December) and 105 (5 January) both return 9.
            if (dTmp >= 1222 || dTmp <= 119) return 9;
            if (dTmp >= 120 && dTmp <= 218) return 10;
            if (dTmp >= 219 && dTmp <= 320) return 11;

            return -1;

        }

        public string GetConstellationName()
        {
            int i;
            i = GetConstellation();

            // The range check keeps any index outside 0–11 from reaching the array and returns an
            // empty string instead.
            if (i >= 0 && i <= 11)
                return ConstellationName[i];
            else
                return "";

        }

        //生肖1
        public string GetLunarAnimal(UInt16 iYear)
        {
            string TmpStr;
            string sOutput;

            TmpStr = "鼠牛虎兔龙蛇马羊猴鸡狗猪";
            // Example: 2008 gives (2008-4)%12 = 0 and returns the first character; 2024 gives
            // 2020%12 = 4 and returns the fifth character.
            sOutput = TmpStr.Substring((iYear - 4) % 12, 1);
            return sOutput;
        }
    }
}
