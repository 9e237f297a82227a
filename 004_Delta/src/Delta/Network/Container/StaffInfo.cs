using UnityEngine;

namespace Delta.Network.Container
{
    // Staff情報
    public class StaffInfo
    {
        /// <summary>
        /// 表示名
        /// </summary>
        public string name;

        /// <summary>
        /// ユーザーUUID
        /// </summary>
        public string uuid;

        /// <summary>
        /// 役割
        /// </summary>
        public RoleId roleId;

        /// <summary>
        /// スタッフ区分
        /// </summary>
        public GradeId gradeId;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="roleId">役割ID</param>
        /// <param name="gradeId">スタッフ区分ID</param>
        /// <param name="uuid">ユーザーUUID</param>
        /// <param name="name">表示名</param>
        public StaffInfo(RoleId roleId, GradeId gradeId,string uuid, string name)
        {
            // Nothing is validated. An out-of-range int cast to RoleId or GradeId is stored as
            // given.
            this.roleId = roleId;
            // GradeId numbers do not rise in declaration order: Guest 0, Exhibitor 10, Developer
            // 20, Staff 30, Owner 9999, Master 99999. Any comparison by value follows these
            // numbers.
            this.gradeId = gradeId;
            this.uuid = uuid;
            this.name = name;
        }

        /// <summary>
        /// ロールID
        /// </summary>
        public enum RoleId
        {
            /// <summary>
            /// 未所属
            /// </summary>
            None = 0,
            /// <summary>
            /// Host(進行役)
            /// </summary>
            Host = 1,
            /// <summary>
            /// Cast(出演)
            /// </summary>
            Cast = 2,
        }

        /// <summary>
        /// スタッフ区分ID
        /// </summary>
        public enum GradeId
        {
            /// <summary>
            /// ゲスト
            /// </summary>
            Guest = 0,
            /// <summary>
            /// マスター
            /// </summary>
            Master = 99999,
            /// <summary>
            /// オーナー
            /// </summary>
            Owner = 9999,
            /// <summary>
            /// スタッフ
            /// </summary>
            Staff = 30,
            /// <summary>
            /// 開発者
            /// </summary>
            Developer = 20,
            /// <summary>
            /// 出展者
            /// </summary>
            Exhibitor = 10,
        }
    }
}
