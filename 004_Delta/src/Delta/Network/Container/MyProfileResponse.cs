/*
 * Defines the profile reply; MyProfileData holds account texts, two point balances and error
 * strings, and can deduct a spend from its balances locally.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// プロフィール情報
    /// </summary>
    [Serializable]
    public class MyProfileResponse : BaseResponse
    {
        public MyProfileData __dat;
    }

    [Serializable]
    public class MyProfileData
    {
        public string accountName;
        public string accountProfile;
        public string accountComment;
        public string defaultAvatarCode;
        public string faceIconVersion;
        public int payPoint;
        public int freePoint;

        public string errCode;
        public string errMsg;
        public string errVar;
        public string errLoc;

        /// <summary>
        /// Computed from the two balances rather than parsed, since JsonUtility reads fields only.
        /// </summary>
        public int PointTotal { get { return payPoint + freePoint; } }

        /// <summary>
        /// ポイント計算を行なう
        /// </summary>
        public void SubPoint(int subPoint)
        {
            SubPoint(PointTotal, subPoint, ref payPoint, ref freePoint);
        }

        /// <summary>
        /// ポイントの引き算
        /// </summary>
        /// <param name="pointTotal"> 合計ポイント </param>
        /// <param name="subPoint"> 減算ポイント </param>
        /// <param name="point"> ポイント </param>
        /// <param name="freePoint"> 無料ポイント </param>
        private void SubPoint( int pointTotal, int subPoint, ref int point, ref int freePoint )
        {
            // 減算ポイントの方が多い
            if( pointTotal < subPoint )
            {
                // A spend above the total, such as 200 against 130, leaves both balances unchanged
                // and reports nothing.
                return;
            }

            // Free points are spent first and any shortfall comes from paid points: pay 100, free
            // 30 and a spend of 50 give free -20, then pay 80 and free 0.
            freePoint -= subPoint;
            if( 0 > freePoint )
            {
                point += freePoint; // 回復ポイントの残りがマイナスの場合、有料ポイントを減算させる
                freePoint = 0;
            }
        }
    }
}
