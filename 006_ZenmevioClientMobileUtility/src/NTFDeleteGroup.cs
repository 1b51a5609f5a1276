/*
 * Records a deleted group together with the delta numbers before and after it; the empty
 * constructor leaves all three fields null.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class NTFDeleteGroup
    {
        public string CurrentDeltaNum;
        public string PrevDeltaNum;
        public string DeletedGroupID;

        public NTFDeleteGroup()
        {
        }

        public NTFDeleteGroup(string currentDeltaNum, string prevDeltaNum, string delededGroupID)
        {
            CurrentDeltaNum = currentDeltaNum;
            PrevDeltaNum = prevDeltaNum;
            DeletedGroupID = delededGroupID;
        }
    }
}
