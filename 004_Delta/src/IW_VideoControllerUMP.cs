using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.Video;

#if UNITY_EDITOR
using UnityEditor;
#endif

using IwSdk.Component;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Action;


public class IW_VideoControllerUMP : MonoBehaviour
{
    [SerializeField]
    public IW_StreamingOBS gmkOBS_;

    private IW_BridgeGimmickUI gmkUI_;

    private int streamingErrorCount_;

    private IEnumerator RetryLoadingURL()
    {
        streamingErrorCount_++;

        yield return new WaitForSeconds(1.0f);
    }

    public void ResetPlaySetup()
    {
        streamingErrorCount_ = 0;

    }
    public IW_VideoControllerBase SetupOBStoControllerUMP(IW_StreamingOBS gmk, IW_BridgeGimmickUI ui)
    {
        ResetPlaySetup();

        gmkOBS_ = gmk;

        if (gmkOBS_ != null)
        {
            if (gmkOBS_.objViewMesh_ != null)
            {
                gmkOBS_.objViewMesh_.SetActive(true);
            }

            gmkUI_ = ui; 
            if (gmkUI_ == null)
            {
                gmkUI_ = GetComponentInChildren<IW_BridgeGimmickUI>();
            }

            if (gmkUI_ != null)
            {
                if (gmkUI_.TypeUI == IwSdk.Common.Constant.GimmickUI.LiveFloor)
                {
                    IW_BridgeGimmickLiveFloorUI _livefloor_ = (IW_BridgeGimmickLiveFloorUI)gmkUI_;

                    _livefloor_.funcCameraSet_ = this.Func_SetMeshObject;
                    _livefloor_.funcSendURL_ = this.Func_TriggerSendURL;
                    _livefloor_.funcSelfieCamera = this.Func_SetSelfieCamera;
                }
            }
        }

        return new IW_VideoControllerBase();
    }


    void Func_TriggerSendURL(string url)
    {
        if (url.Length < 1 || gmkOBS_.obsSendURL_ == null)
            return;

        Delta.VtClient.Gimmick.IW_BridgeGimmick.instance.SetAnyActionURL(gmkOBS_.obsSendURL_, url);
    }


    void Func_SetSelfieCamera()
    {
        if (gmkOBS_.obsSelfieCamera_ == null)
            return;

        Delta.VtClient.Gimmick.IW_BridgeGimmick.instance.SelfieCamera(gmkOBS_.obsSelfieCamera_);
    }

    void Func_SetMeshObject(IW_StreamingOBS.CameraActiveData data)
    {
        if (data == null || data.datActive_ == null)
            return;

        Delta.VtClient.Gimmick.IW_BridgeGimmick.instance.SetTargetTextureCameraActiveAction(gmkOBS_.obsCameraActive_, data.datActive_);
    }


    public void Event_TextureReady(Texture2D tex)
    {
        if (tex != null)
        {
            if (gmkOBS_ != null && gmkOBS_.objViewMeshBG_ != null)
            {
                SetScreenSize(gmkOBS_.objViewMesh_, gmkOBS_.objViewMeshBG_, tex.width, tex.height);
            }

            Debug.Log(">. Texture Ready: " + tex.width.ToString() + " / " + tex.height.ToString() + " : " + tex.name);
        }
    }


    static private void SetScreenSize(GameObject obj, GameObject bg, int w, int h)
    {
        Transform ct = bg.transform;
        Vector3 s = ct.lossyScale;

        bool isTall = s.y < s.x;

        int tW = w;
        int tH = h;

        float scW = 1.0f / tW;
        float scH = 1.0f / tH;
        float sc = isTall ? scH : scW;

        float siw = tW * scW * s.x;
        float sih = tH * scH * s.y;
        float nsc = 1.0f;

        if (isTall == true)
        {
            nsc = s.y;
            sc = scH;

            if (siw < tW * scH * nsc)
            {
                nsc = s.x;
                sc = scW;
            }
        }
        else
        {
            nsc = s.x;
            sc = scW;

            if (sih < tH * scW * nsc)
            {
                nsc = s.y;
                sc = scH;
            }
        }

        obj.transform.localScale = new Vector3(tW * sc * nsc, tH * sc * nsc, ct.transform.localScale.z);
    }
}
