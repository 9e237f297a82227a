/*
 * Holds a serial ID for a ride-on point, kept as a serialized field for the Inspector and readable
 * or writable through SerialId.
 */
using UnityEngine;

namespace IwSdk.Component.RideOn
{
    /// <summary>
    /// ライドオンポイント
    /// </summary>
    public class IW_RideOnTarget : MonoBehaviour
    {
		// セーブ用文字列
		public const string STOREDINFO_TITLE = "RideonTarget";

		[SerializeField] uint serialId_ = 0;						// シリアルID

		// プロパティ
		public uint SerialId
        {
			get { return serialId_; }
			set { serialId_ = value; }
        }
    }
}
