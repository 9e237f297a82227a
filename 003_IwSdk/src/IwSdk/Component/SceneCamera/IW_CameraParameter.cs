/*
 * Holds per-camera settings configured in the Inspector and exposes them through read-only
 * accessors. It also has a few runtime properties that other code sets to track attachment to a
 * character and a stored material. Among the serialized values, only the camera type can be
 * changed through code here.
 */
using UnityEngine;
using IwSdk.Component.Character;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Common.Constant;

namespace IwSdk.Component.SceneCamera
{
    /// <summary>
    /// ExecuteInEditMode makes Unity run this component's Update in the editor as well; the Update
    /// here is empty.
    /// </summary>
    [ExecuteInEditMode]
	public class IW_CameraParameter : MonoBehaviour {

		/// <summary>
		/// The non-zero values are the distinct bits 1, 2 and 4, with Nothing as 0.
		/// </summary>
		public enum CameraType
		{
			Nothing = 0,		// 指定なし
			Presence = 0x0001,	// プレゼンスカメラ
			Fixed = 0x0002,     // 固定カメラ
			Attach = 0x0004,	// アタッチカメラ
		}

        [SerializeField] CameraType cameraType;
		[SerializeField] bool acceptChangeFov;      // 視野角の変更を受けます
		[SerializeField] bool acceptChangeTransform;// 自身の移動を受け付けます
        [SerializeField] Vector3 groundPosition;    // オブジェクトを配置する理想の接地座標

		[SerializeField] bool autoLandParam;			// 着地に関するパラメーターを自動算出する
		[SerializeField] string cameraName_ = "";		// カメラ名
		[SerializeField] int cameraId;					// カメラの直接呼び出し等で使うID。-1のものは使わない。

		[SerializeField] Material renderTextureMaterial;    // RenderTexture表示用のマテリアル
		[SerializeField] MeshRenderer renderTextureTargetMesh;		// RenderTexture表示用のメッシュ

		[SerializeField] GameObject attachNameDisplayText;		// アタッチカメラのネーム表示用テキスト。文字列は表示時に動的に差し込む物とします

		// アタッチ状態のチェック用
        public string AttacheCharacter { get; set; } = "";		// アタッチ中のキャラクター名
		/// <summary>
		/// -1 and an empty name are the defaults before any attachment is recorded.
		/// </summary>
		public int AttachId { get; set; } = -1;					// アタッチ中のキャラクターID

		public int CameraId { get { return cameraId; } }

		// アタッチ対象の地面位置
        public Vector3 GetGroundPosition()
        {
            return groundPosition;
        }
        public CameraType GetCameraType()
        {
            return cameraType;
        }

		public MeshRenderer RenderTextureTargetMesh { get { return renderTextureTargetMesh; } }
		public Material RenderTextureMaterial { get { return renderTextureMaterial; } }
		/// <summary>
		/// Null until another component stores a material here.
		/// </summary>
		public Material OldMaterial { get; set; } = null;
		public string CameraName { get { return cameraName_; } }

		public bool Attached { get; set; } = false;		// ターゲットにされたらする
		public GameObject AttachNameDisplayText { get { return attachNameDisplayText; } }

		public void SetCameraType(CameraType type)
		{
			cameraType = type;
		}

        // Updateing
        void Update()
        {
        }
    }
}
