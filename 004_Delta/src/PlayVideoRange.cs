/*
 * Draws a translucent red ground marker for a video play area, shaped either as a circular sector
 * or as a rectangle, with an outline and a pulsing alpha. CreatePlayVideoRange instantiates the
 * prefab at the parent's position and heading. One of the two Initialize overloads must then be
 * called. Initialize caches the renderer's material, starts an iTween ping-pong tween that feeds
 * OnUpdateAlpha, and builds the mesh in the object's local XY plane. Destroy removes the whole
 * marker object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 動画再生レンジを表示するコンポーネント
/// </summary>
public class PlayVideoRange : MonoBehaviour
{
    /// <summary>
    /// Mesh dimensions in local units. radius_ serves the sector overload and width_ and depth_
    /// serve the rectangle one; each is overwritten by its Initialize before the mesh is built.
    /// </summary>
    private float radius_ = 10;
    private float width_ = 20;
    private float depth_ = 10;
    /// <summary>
    /// Sector span in degrees; the default 0 to 360 makes a full disc.
    /// </summary>
    private float startDeg_ = 0;
    private float endDeg_ = 360;

    // 三角形ポリゴン数
    private int triangleNum_ = 30;

    private MeshFilter meshFilter_;
    private MeshRenderer meshRenderer_;
    /// <summary>
    /// Read only when the alpha tween is built inside Initialize, so changing these afterwards has
    /// no effect on a running tween.
    /// </summary>
    private float time_ = 1;
    private float speed_ = 0.5f;
    /// <summary>
    /// Holds this renderer's own material instance taken in Initialize. OnUpdateAlpha writes to it,
    /// so it must be set before the tween starts calling back.
    /// </summary>
    private Material spritesDefaultMaterial_;

    public static PlayVideoRange CreatePlayVideoRange(Transform parent)
    {
        var prefab = Resources.Load("Prefab/ShareContent/PlayVideoRange");
        var playerMenuObj = (GameObject)GameObject.Instantiate(prefab
            , parent.position, Quaternion.identity);
        // Height is fixed at 0.6 whatever the parent's height. The object is not parented, so it
        // stays where it was placed if the parent later moves.
        playerMenuObj.transform.position = new Vector3(parent.position.x, 0.6f, parent.position.z);
        // Replacing the X angle with -90 lays the mesh, which is built in local XY, flat, while
        // keeping the parent's Y and Z angles.
        playerMenuObj.transform.rotation = Quaternion.Euler(-90, parent.rotation.eulerAngles.y, parent.rotation.eulerAngles.z);

        return playerMenuObj.GetComponent<PlayVideoRange>();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="radius"></param>
    public void Initialize(float radius)
    {
        radius_ = radius;
        meshFilter_ = GetComponent<MeshFilter>();
        meshRenderer_ = GetComponent<MeshRenderer>();
        // Reading Renderer.material gives this renderer its own material copy, so the colour and
        // the later alpha changes affect only this marker. The 0.5 alpha is soon replaced by the
        // tween values.
        meshRenderer_.material.color = new Color(1, 0, 0, 0.5f);
        spritesDefaultMaterial_ = meshRenderer_.material;

        // Hashtableでパラメータ指定
        Hashtable hashTableFrom = new Hashtable();
        hashTableFrom.Add("from", 0.2f); // キー"from"で開始値を指定
        hashTableFrom.Add("to", 0.8f); // キー"to"で終了値を指定    

        hashTableFrom.Add("time", time_); // キー"time"で処理時間（秒）を指定
        hashTableFrom.Add("speed", speed_); // キー"speed"で速度を指定

        hashTableFrom.Add("easeType", iTween.EaseType.linear); // キー"easeType"でイージングの種類を指定
        hashTableFrom.Add("loopType", iTween.LoopType.pingPong); // キー"loopType"でループの種類を指定

        hashTableFrom.Add("onupdate", "OnUpdateAlpha"); // キー"onupdate"で処理に使うメソッドを指定
        hashTableFrom.Add("onupdatetarget", this.gameObject); //キー"onupdatetarget"で"onupdate"キーで指定したメソッドの持ち主を指定

        Hashtable args = hashTableFrom;

        // iTween repeats the linear 0.2 to 0.8 sweep forward and back without end, calling
        // OnUpdateAlpha on this object with each value. It must come after the material is cached
        // above.
        iTween.ValueTo(this.gameObject, args);

        // 扇形メッシュ生成
        meshFilter_.mesh = CreateCirculatorSectorMesh(radius_);

        // The outline is added only when none exists, so calling Initialize again does not stack
        // outlines.
        if (!gameObject.GetComponent<Outline>())
        {
            Outline outline = this.gameObject.AddComponent<Outline>();
            outline.OutlineMode = Outline.Mode.OutlineAll;
            outline.OutlineColor = Color.red;
            outline.OutlineWidth = 3f;
        }      
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="width"></param>
    /// <param name="depth"></param>
    public void Initialize(float width, float depth)
    {
        width_ = width;
        depth_ = depth;
        meshFilter_ = GetComponent<MeshFilter>();
        meshRenderer_ = GetComponent<MeshRenderer>();
        meshRenderer_.material.color = new Color(1, 0, 0, 0.5f);
        spritesDefaultMaterial_ = meshRenderer_.material;          

        // Hashtableでパラメータ指定
        Hashtable hashTableFrom = new Hashtable();
        hashTableFrom.Add("from", 0.2f); // キー"from"で開始値を指定
        hashTableFrom.Add("to", 0.8f); // キー"to"で終了値を指定    

        hashTableFrom.Add("time", time_); // キー"time"で処理時間（秒）を指定
        hashTableFrom.Add("speed", speed_); // キー"speed"で速度を指定

        hashTableFrom.Add("easeType", iTween.EaseType.linear); // キー"easeType"でイージングの種類を指定
        hashTableFrom.Add("loopType", iTween.LoopType.pingPong); // キー"loopType"でループの種類を指定

        hashTableFrom.Add("onupdate", "OnUpdateAlpha"); // キー"onupdate"で処理に使うメソッドを指定
        hashTableFrom.Add("onupdatetarget", this.gameObject); //キー"onupdatetarget"で"onupdate"キーで指定したメソッドの持ち主を指定

        Hashtable args = hashTableFrom;

        iTween.ValueTo(this.gameObject, args);

        // メッシュ生成
        meshFilter_.mesh = CreateRectangleMesh(width_, depth_);

        if (!gameObject.GetComponent<Outline>())
        {
            Outline outline = this.gameObject.AddComponent<Outline>();
            outline.OutlineMode = Outline.Mode.OutlineAll;
            outline.OutlineColor = Color.red;
            outline.OutlineWidth = 3f;
        }
    }

    /// <summary>
    /// Keeps the material's RGB and replaces only alpha, so the red tint survives the pulsing.
    /// </summary>
    private void OnUpdateAlpha(float alpha)
    {       
        // 透過度の更新
        spritesDefaultMaterial_.color = new Color(spritesDefaultMaterial_.color.r, spritesDefaultMaterial_.color.g, spritesDefaultMaterial_.color.b, alpha);
    }

    /// <summary>
    /// Mesh生成
    /// </summary>
    /// <returns></returns>
    private Mesh CreateCirculatorSectorMesh(float radius)
    {
        Mesh mesh = new Mesh();

        // Vertex 0 stays at the origin as the fan centre. Vertices 1 to triangleNum_+1 lie on the
        // arc, one more than the triangle count, so the last triangle has an end point.
        var vertices = new Vector3[triangleNum_ + 2];
        var uv = new Vector2[triangleNum_ + 2];
        // Angle step in radians per triangle; with the defaults, 360/30 gives 12 degrees.
        float per = Mathf.Deg2Rad * (endDeg_ - startDeg_) / triangleNum_;

        for (int i = 1; i < triangleNum_ + 2; i++)
        {
            // Vertex i sits at angle step*(i-1) past startDeg_. With radius 10, i=1 gives (10, 0)
            // and i=16 gives 180 degrees, (-10, 0); for a full circle, the last vertex repeats the
            // first.
            float x = Mathf.Cos(per * (i - 1) + (Mathf.Deg2Rad * startDeg_));
            float y = Mathf.Sin(per * (i - 1) + (Mathf.Deg2Rad * startDeg_));
            vertices[i] = new Vector3(x * radius, y * radius);
            // UVs map the unit circle onto the 0..1 texture square.
            uv[i] = new Vector2(x * 0.5f + 0.5f, y * 0.5f + 0.5f);
        }

        var triangles = new int[triangleNum_ * 3];
        for (int i = 0; i < triangleNum_; i++)
        {
            // Each triangle fans from the centre: triangle i uses vertices 0, i+1 and i+2.
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = i + 2;
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        return mesh;
    }


    /// <summary>
    /// Mesh生成
    /// </summary>
    /// <returns></returns>
    private Mesh CreateRectangleMesh(float width, float depth)
    {
        Mesh mesh = new Mesh();

        int triangleConstant = 2;
        var vertices = new Vector3[triangleConstant + 2];
        var uv = new Vector2[triangleConstant + 2];
        var triangles = new int[triangleConstant * 3];

        // The rectangle starts at local y=0 and extends depth along +y, centred on x=0 across its
        // width.
        vertices[0] = new Vector3(-width / 2, 0);
        vertices[1] = new Vector3(-width / 2, depth);
        vertices[2] = new Vector3(width / 2, depth);
        vertices[3] = new Vector3(width / 2, 0);

        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 1);
        uv[3] = new Vector2(1, 0);

        // ポリゴンを6頂点で形成
        for (int i = 0; i < triangleConstant; i++)
        {
            // Two fan triangles split the quad: (0,1,2) and (0,2,3).
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = i + 2;
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        return mesh;
    }

    /// <summary>
    /// コンポーネント破棄
    /// </summary>
    public void Destroy()
    {
        // Passing the GameObject selects the inherited static Object.Destroy overload rather than
        // this method, removing the marker together with its components.
        Destroy(this.gameObject);
    }
}
