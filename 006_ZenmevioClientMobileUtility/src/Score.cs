namespace Zenmevio.Client.Mobile.Utility
{
    /// <summary>
    ///说明：积分情况
    /// </summary>
    public class Score
    {
        //积分
        public int score_value = 0;
        //等级
        public int score_level = 0;
        //此活动获得积分
        public int level_score = 0;

    }
}
