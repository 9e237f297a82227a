/*
 * Renders a planar reflection every frame. A hidden camera is placed at the mirror image of the
 * main camera across the plane through this object's position, with this object's up vector as the
 * plane normal. It draws into one render texture per eye, and this object's material reads those
 * textures. Update fetches the main camera through the registered getter and calls
 * CreateCameraObject once that camera exists. After that it calls SetRefCamera and renders the
 * left eye every frame, and the right eye only while the main camera renders in stereo.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// ミラーコンポーネントクラス
    /// </summary>
    /// <remarks>
    /// ミラーの設置手順は、
    /// ミラーとなるモデルにMirrorコンポーネントをアタッチして
    /// 反射オブジェクトをCullingMask。
    /// MainCameraゲッターデリゲートを登録してください。
    /// 
    /// 反射がオンにならない場合は、対象モデルが
    /// Piplelineに認識されない場合がありますので、Opaqueにてレンダーできるのか
    /// ご確認ください。
    ///</remarks>
    public class IW_Mirror : MonoBehaviour
    {
        /// <summary>
        /// Supplies the camera to reflect. Update calls it only while both the main camera and the
        /// reflection camera are unset, so it may return null until a camera exists.
        /// </summary>
        public delegate Camera MainCameraGetterDelg();

        //現在のメインカメラ
        private Camera mainCamera_;

        /// <summary>
        /// 反射カメラコンポーネント
        /// </summary>
        private Camera refCamera_;

        /// <summary>
        /// 反射カメラのゲームオブジェクト
        /// </summary>
        private GameObject refCameraObject_;

        /// <summary>
        /// 反射用マテリアル
        /// </summary>
        private Material refPalneMaterial_;

        /// <summary>
        /// 反射テクスチャ（左眼）
        /// </summary>
        private RenderTexture refTextureLeft_;

        /// <summary>
        /// 反射テクスチャ（右眼）
        /// </summary>
        private RenderTexture refTextureRight_;

        /// <summary>
        /// Layers set here are removed from the reflection camera's mask in CreateCameraObject, so
        /// they do not appear in the mirror. The default 0 removes none.
        /// </summary>
        [SerializeField]
        private LayerMask cullingMask_ = 0;

        /// <summary>
        /// Number of mask bits CreateCameraObject checks, one per Unity layer.
        /// </summary>
        private uint layerCount_ = 32;

        private MainCameraGetterDelg mainCameraGetter_ = null;

        private bool upAsFront = false;

        /// <summary>
        /// メインカメラ取得デリゲートセッター
        /// </summary>
        public MainCameraGetterDelg MainCameraGetter
        {
            // Write-only. Without a getter, mainCamera_ stays null and Update never builds or
            // renders the reflection camera.
            set
            {
                mainCameraGetter_ = value;
            }
        }

        /// <summary>
        /// The material came from Renderer.material, which gives this object its own instance, so
        /// it is destroyed here together with the component.
        /// </summary>
        private void OnDestroy()
        {
            if (refPalneMaterial_ != null)
            {
                Destroy(refPalneMaterial_);
            }
        }

        /// <summary>
        /// 反射カメラ作成
        /// </summary>
        private void CreateCameraObject()
        {
            // Built only after mainCamera_ is known, because the texture size depends on whether
            // that camera is in stereo.
            refCameraObject_ = new GameObject();
            refCameraObject_.name = "Ref Camera";


            refCamera_ = refCameraObject_.AddComponent<Camera>();
            // Disabled so it draws only when Update calls Render, after SetRefCamera has set its
            // matrices for that eye.
            refCamera_.enabled = false;

            // Parented to the mirror, so it is destroyed with it.
            refCamera_.transform.SetParent(transform);



            int width = 0;
            int height = 0;

            // Textures are sized once here: per-eye XR resolution in stereo, screen size
            // otherwise. The 16 passed below is the depth-buffer bit count.
            if (mainCamera_.stereoEnabled)
            {//VR
                width = XRSettings.eyeTextureWidth;
                height = XRSettings.eyeTextureHeight;
            }
            else
            {
                width = Screen.width;
                height = Screen.height;
            }

            refTextureLeft_ = new RenderTexture(width, height, 16, RenderTextureFormat.Default);
            refTextureRight_ = new RenderTexture(width, height, 16, RenderTextureFormat.Default);



            // int.MaxValue has every bit but bit 31 set. The loop then clears each layer selected
            // in cullingMask_; for example, a mask of 0b100 clears layer 2 only.
            refCamera_.cullingMask = int.MaxValue;

            for (int i = 0; i < layerCount_; i++)
            {
                if ((cullingMask_ & (1 << i)) != 0)
                {
                    refCamera_.cullingMask &= ~(1 << i);
                }
            }

            // Both textures are bound now, so the material has them before the first render in
            // Update.
            refPalneMaterial_ = gameObject.GetComponent<Renderer>().material;

            refPalneMaterial_.SetTexture("_ReflectionTexLeft", refTextureLeft_);
            refPalneMaterial_.SetTexture("_ReflectionTexRight", refTextureRight_);

            refCamera_.transform.localScale = new Vector3(1, 1, 1);

            refCamera_.depth = -5;

            refCamera_.nearClipPlane = 0.01f;
        }


        /// <summary>
        /// 反射カメラ調整
        /// </summary>
        /// <param name="eye">対象の眼</param>
        private void SetRefCamera(Camera.StereoscopicEye eye)
        {
            // Picks the texture this pass writes into. Any other eye value keeps the previous
            // target.
            switch (eye)
            {
                case Camera.StereoscopicEye.Left:
                    refCamera_.targetTexture = refTextureLeft_;
                    break;

                case Camera.StereoscopicEye.Right:
                    refCamera_.targetTexture = refTextureRight_;
                    break;

                default:
                    break;
            }

            //法線
            var normal = transform.up;

            //位置
            var origin = transform.position;

            //平面定数（原点から平面までの距離）
            var d = -Vector3.Dot(normal, origin);

            //指定した平面による反射行列
            var refMat = getReflectionMatrix(new Vector4(normal.x, normal.y, normal.z, d));

            // Worked case for the plane above: normal (0,1,0) at origin (0,2,0) gives d = -2, and
            // refMat maps y to 4 - y. An eye at height 5 is therefore mirrored to -1.
            var position = Vector3.zero;

            var viewMatrix = Matrix4x4.identity;
            // refMat on the right reflects world points first, and then this eye's view matrix
            // views them as that eye would.
            if (mainCamera_.stereoEnabled)
            {
                viewMatrix = mainCamera_.GetStereoViewMatrix(eye) * refMat;

                Vector3 vrlocalPos;
                if (eye == Camera.StereoscopicEye.Left)
                {
                    vrlocalPos = InputTracking.GetLocalPosition(XRNode.LeftEye);
                }
                else
                {
                    vrlocalPos = InputTracking.GetLocalPosition(XRNode.RightEye);
                }
                vrlocalPos.z = 0;//カメラの前後は外す（一定にする）

                // The tracked eye offset is applied in the main camera's frame. Because z was
                // zeroed, only the sideways and vertical offsets move this position.
                position = mainCamera_.transform.position + mainCamera_.transform.TransformVector(vrlocalPos);
            }
            else
            {
                // The mono path ignores eye, so the left-eye call renders the only image into the
                // left texture.
                viewMatrix = mainCamera_.worldToCameraMatrix * refMat;

                position = mainCamera_.transform.position;
            }


            // Reflected eye position for the camera transform. The view actually used comes from
            // the worldToCameraMatrix assigned next.
            var reflectPos = refMat.MultiplyPoint(position);

            refCamera_.transform.position = reflectPos;

            refCamera_.worldToCameraMatrix = viewMatrix;

            //平面上の点をビュー空間へ変換
            var rot = viewMatrix.MultiplyPoint(origin);

            //法線をビュー空間へ変換
            var dir = viewMatrix.MultiplyVector(normal).normalized;

            // Mirror plane in view space as (normal, -dot(point, normal)). It becomes the near
            // clip plane, so geometry behind the mirror is cut away.
            var clipPlanc = new Vector4(dir.x, dir.y, dir.z, -Vector3.Dot(rot, dir));

            // Starts from the main camera's own projection, per eye in stereo, so the field of
            // view matches what the viewer sees.
            Matrix4x4 projection;

            if (mainCamera_.stereoEnabled)
            {
                projection = mainCamera_.GetStereoProjectionMatrix(eye);//カメラ特有の射影行列
            }
            else
            {
                projection = mainCamera_.projectionMatrix;
            }

            MakeProjectionMatrixOblique(ref projection, clipPlanc); // Learn from http://www.terathon.com/code/oblique.html

            refCamera_.projectionMatrix = projection; //ミラー用のプロジェクション行列を割り当てる
        }

        /// <summary>
        /// 反射行列オブジェクト作成
        /// </summary>
        /// <param name="mat"></param>
        /// <returns></returns>
        private Matrix4x4 getReflectionMatrix(Vector4 mat)
        {
            // Reflection across the plane (a,b,c,d) with a unit normal. The upper 3x3 is I - 2nnᵀ
            // and the last column is -2d·n. transform.up is unit length, which this form needs.
            var refMat = new Matrix4x4();

            refMat.m00 = 1 - 2 * mat.x * mat.x; refMat.m01 = -2 * mat.x * mat.y; refMat.m02 = -2 * mat.x * mat.z; refMat.m03 = -2 * mat.x * mat.w;
            refMat.m10 = -2 * mat.x * mat.y; refMat.m11 = 1 - 2 * mat.y * mat.y; refMat.m12 = -2 * mat.y * mat.z; refMat.m13 = -2 * mat.y * mat.w;
            refMat.m20 = -2 * mat.x * mat.z; refMat.m21 = -2 * mat.y * mat.z; refMat.m22 = 1 - 2 * mat.z * mat.z; refMat.m23 = -2 * mat.z * mat.w;
            refMat.m30 = 0; refMat.m31 = 0; refMat.m32 = 0; refMat.m33 = 1;

            return refMat;
        }

        /// <summary>
        /// 符号（sign）を取得します。
        /// </summary>
        /// <param name="a">値</param>
        /// <returns>符号</returns>
        private static float getsign(float a)
        {
            // Zero maps to zero, which drops that axis term from v in MakeProjectionMatrixOblique.
            if (a > 0.0f) return 1.0f;
            if (a < 0.0f) return -1.0f;
            return 0.0f;
        }

        /// <summary>
        /// Rewrites the projection's third row (indexer slots 2, 6, 10, 14, column-major) so the
        /// near plane becomes clipPlane. v is the camera-space frustum corner opposite the plane,
        /// derived from the projection's own terms. Scaling the plane by 2/dot(plane, v) places
        /// that corner at depth 1.
        /// </summary>
        private static void MakeProjectionMatrixOblique(ref Matrix4x4 matrix, Vector4 clipPlane)
        {
            Vector4 v;
            v.x = (getsign(clipPlane.x) + matrix[8]) / matrix[0];
            v.y = (getsign(clipPlane.y) + matrix[9]) / matrix[5];
            v.z = -1.0f;
            v.w = (1.0f + matrix[10]) / matrix[14];
            Vector4 c = clipPlane * (2 / Vector4.Dot(clipPlane, v));
            matrix[2] = c.x;
            matrix[6] = c.y;
            matrix[10] = c.z + 1;
            matrix[14] = c.w;
        }


        /// <summary>
        /// Update
        /// </summary>
        private void Update()
        {
            //メインカメラ取得デリゲートを登録している場合は、カメラ又は反射カメラが無ければ再構築
            if (mainCameraGetter_ != null && mainCamera_ == null && refCamera_ == null)
            {
                // Retried every frame while the getter returns null.
                mainCamera_ = mainCameraGetter_();
                if (mainCamera_ != null)
                {
                    CreateCameraObject();
                }
            }

            if (mainCamera_ == null || refCamera_ == null)
            {
                return;
            }

            // Saved so the active render target after this method is the same as before, whatever
            // Render left active.
            RenderTexture orgRenderTexture = RenderTexture.active;

            #region レンダリング（Left）

            //反射カメラ調整
            SetRefCamera(Camera.StereoscopicEye.Left);

            //カリング反転
            GL.invertCulling = true;

            //反射カメラレンダリング
            refCamera_.Render();

            //カリング反転を戻す
            GL.invertCulling = false;

            //反射テクスチャ設定
            refPalneMaterial_.SetTexture("_ReflectionTexLeft", refTextureLeft_);

            #endregion //レンダリング（Left）

            #region レンダリング（Right）

            // The right eye repeats the left pass. Culling is inverted around each Render because
            // the reflection flips winding order, which would otherwise cull front faces. It is
            // reset at once so other rendering is unaffected.
            if (mainCamera_.stereoEnabled)
            {
                SetRefCamera(Camera.StereoscopicEye.Right);
                GL.invertCulling = true;
                refCamera_.Render();
                GL.invertCulling = false;
                refPalneMaterial_.SetTexture("_ReflectionTexRight", refTextureRight_);
            }

            #endregion //レンダリング（Right）

            RenderTexture.active = orgRenderTexture;
        }
    }
}
