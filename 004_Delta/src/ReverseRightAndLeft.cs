/*
 * Mirrors a camera's output from left to right. OnPreCull saves the projection matrix and applies
 * an x scale of -1, and OnPostRender puts the saved matrix back.
 */
using UnityEngine;

public class ReverseRightAndLeft : MonoBehaviour
{
    [SerializeField]
    private Camera cam;
    Matrix4x4 reverseProjMat;
    Matrix4x4 prevMat;
    void Start()
    {
        reverseProjMat = Matrix4x4.Scale(new Vector3(-1, 1, 1));
    }

    void ReverseCamProj()
    {
        cam.projectionMatrix *= reverseProjMat;
    }
    void ResetCamProj()
    {
        cam.projectionMatrix = prevMat;
    }

    void OnPreCull()
    {
        if (cam == null) { return; }
        prevMat = cam.projectionMatrix;
        ReverseCamProj();
    }

    void OnPreRender()
    {
        // Mirroring reverses the winding of every triangle, so culling is inverted to keep front
        // faces visible.
        GL.invertCulling = true;
    }
    void OnPostRender()
    {
        GL.invertCulling = false;

        if (cam == null) { return; }
        ResetCamProj();
    }
}
