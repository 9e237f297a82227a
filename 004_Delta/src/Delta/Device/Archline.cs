/*
 * Draws an arc as a LineRenderer and reports where the arc first meets a collider. Callers drive
 * it every frame through ObmitUpdate, passing a start point and a direction. That call scrolls the
 * line material's texture. It then steps the arc under a constant downward pull, ray-casting each
 * short segment. Finally it writes the points to the renderer and moves the hit marker.
 * SetlineActive shows or hides the line and creates the marker from hitPrefab on first use. Both
 * public methods do nothing until Start has found or added the renderer.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Delta.Device
{
    public class Archline : MonoBehaviour
    {
        /// <summary>
        /// Found or added in Start; ObmitUpdate and SetlineActive return early while this is still
        /// null.
        /// </summary>
        private LineRenderer Obmit;


        // 線のマテリアル
        [SerializeField]
        private Material lineMat;

        //どっちに流れるかのフラグ
        [SerializeField]
        private bool rollX;
        [SerializeField]
        private bool rollY;
        /// <summary>
        /// Accumulated texture scroll, kept within [-1, 1] by MatUpdate.
        /// </summary>
        private float offsetX;
        private float offsetY;

        //精度
        private float curveAccyracy = 0.3f;

        //軌道描画の描画する点
        private int orbitPoint = 70;
        /// <summary>
        /// Downward change to the direction's y, scaled by curveAccyracy per step: 0.1 × 0.3 = 0.03
        /// per point.
        /// </summary>
        private float grabity = 0.1f;

        //レイヤー指定用文字列
        [SerializeField]
        private string nonhitLayer = "UI";

        //tex流れスピード
        [SerializeField]
        private float texSpeedX = 0.05f;
        [SerializeField]
        private float texSpeedY = 0.05f;

        [SerializeField]
        private GameObject hitPrefab;
        private GameObject hitObj;

        // 開始処理
        void Start()
        {
            // ラインレンダラーを追加.
            if (GetComponent<LineRenderer>())
            {
                Obmit = GetComponent<LineRenderer>();
            }
            else
            {
                Obmit = gameObject.AddComponent<LineRenderer>();

            }
            //保持出来る線の精度を決める
            Obmit.positionCount = orbitPoint;

            //マテリアルを変えていればそれにするし、そうでないなら初期のものを持ってくる
            if (lineMat)
            {
                // Working on a copy means that scrolling mainTextureOffset changes only this line
                // and not the shared material asset.
                lineMat = Instantiate(lineMat);
                if (Obmit)
                {
                    Obmit.material = lineMat;
                }
            }
            else if (Obmit)
            {
                lineMat = Obmit.material;
            }
        }

        //材質の流れ更新
        void MatUpdate()
        {
            if (!lineMat)
                return;

            if (rollX)
            {

                offsetX += texSpeedX;
                // Wraps by one whole unit, so 0.98 + 0.05 = 1.03 becomes 0.03 and the offset never
                // grows without bound.
                if (1f < offsetX)
                {
                    offsetX--;
                }
                if (-1f > offsetX)
                {
                    offsetX++;
                }
            }

            if (rollY)
            {

                offsetY += texSpeedY;
                if (1f < offsetY)
                {
                    offsetY--;
                }
                if (-1f > offsetY)
                {
                    offsetY++;
                }
            }

            lineMat.mainTextureOffset = new Vector2(offsetX, offsetY);

        }

        //軌道の更新、始点・ベクトルを基に地点を指し示す
        public MovePoint ObmitUpdate(Vector3 pos, Vector3 vec)
        {
            MatUpdate();

            MovePoint newPoint;
            newPoint.pos = Vector3.zero;
            newPoint.onPlane = false;

            if (!Obmit)
            {
                return newPoint;
            }

            Vector3 Linepos = pos;
            Vector3 Linevec = vec;

            Ray selfRay = new Ray(Linepos, Linevec);

            RaycastHit hit;

            Vector3 hitpos = Vector3.zero;
            bool hitCheck = false;
            //簡易
            List<Vector3> points = new List<Vector3>();
            // Layer mask of every layer except 5 and 9, so the arc passes through objects on those
            // two layers.
            int nonhit = ~((1 << 5) | (1 << 9));

            // Each pass records the current point, casts a ray 0.6 long (twice the step) along the
            // current direction, advances by direction × 0.3 and bends the direction down. With
            // vec (0,0,1), each step moves 0.3 forward while y drops by 0, then 0.009, then 0.018,
            // and so on.
            for (int i = 0; i < orbitPoint; i++)
            {
                points.Add(Linepos);
                //レイヤーで指定するくらいならレイキャストでのタグ指定の方がいいかもしれない・・・重量の問題となる・・・
                if (!hitCheck)
                {
                    if (Physics.Raycast(new Ray(Linepos, Linevec), out hit, (curveAccyracy * 2f), nonhit))
                    {
                        hitpos = hit.point;
                        hitCheck = true;
                    }
                    Linepos += Linevec * curveAccyracy;

                    Linevec.y -= grabity * curveAccyracy;
                }
            }

            // On a miss, pos stays at zero and onPlane stays false.
            newPoint.pos = hitpos;
            newPoint.onPlane = hitCheck;

            // The marker exists only after SetlineActive has created it from hitPrefab.
            if (hitObj)
            {
                hitObj.transform.position = hitpos;
            }

            // 実際の線を求める
            Obmit.SetPositions(points.ToArray());

            return newPoint;
        }


        public void SetlineActive(bool f)
        {
            if (!Obmit)
            {
                return;
            }

            Obmit.enabled = f; if (hitObj)
            {
                hitObj.SetActive(f); 
                return;
            }
            if (hitPrefab)
            {
                // Created on the first call that finds no marker; later calls only toggle it.
                // Without hitPrefab no marker is ever made.
                hitObj = Instantiate(hitPrefab);
                hitObj.SetActive(f);
            }
            return;
        }

        /// <summary>
        /// Result of ObmitUpdate: the first hit point of the arc, and whether any hit occurred.
        /// </summary>
        public struct MovePoint
        {
            public Vector3 pos;
            public bool onPlane;
        }
    }
}
