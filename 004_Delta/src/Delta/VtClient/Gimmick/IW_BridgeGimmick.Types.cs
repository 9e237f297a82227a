using System;
using System.Collections.Generic;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using Paroxe.PdfRenderer;
using UnityEngine;

namespace Delta.VtClient.Gimmick
{
    // The bridge's own record types.
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        public enum ViewerType { None, OldViewer, FullScreen }
        // Normal is the last step: "< Synchronized" means the server time is not known yet.
        public enum ServerTimerCheckStep { Join, TimerInit, Synchronized, Normal }
        public enum AreaDelegateType { INTO, STAY, EXIT }
        // Where the current time stands against an event ticket's period.
        private enum EventStatus { Before, Hold, After }
        // The first byte of an object-create packet: a new object, or a child of one.
        private enum GIMMICK_CREATE_DATA_TYPE_ : byte { HOLDER, CHILD }
        public enum SYNC_TYPE : ulong { SYNCHRONIZER, SYNCHRONIZERtoHOLDER }

        /// <summary>One PDF of the world's bank: where it comes from and, once loaded, its bytes and document.</summary>
        public class BuildedPDF
        {
            public string url_ = "";
            public bool isSaveOK_;
            public bool isOverride_;
            public byte[] bytes_;
            public PDFDocument document_;
        }

        /// <summary>A PDF being downloaded for a viewer.</summary>
        public class WebReservedPDF
        {
            public int assign_;
            public int page_;
            public bool isLocal_;
            public IW_PDFDisplay displayTarget_;
        }

        public class PDFLoadContext
        {
            public int loadBankAssign_;
            public int loadPage;
            public Coroutine pdfLoadCoroutine_;
        }

        /// <summary>A display waiting for a PDF page.</summary>
        public class LoadEndDisplayPDF
        {
            public IW_PDFDisplay displayTarget_;
            public int page_;
            public bool isLocal_;
            public ViewerType viewerType_;

            public LoadEndDisplayPDF(IW_PDFDisplay display, int page, bool isLocal, ViewerType viewerType)
            {
                displayTarget_ = display;
                page_ = page;
                isLocal_ = isLocal;
                viewerType_ = viewerType;
            }
        }

        /// <summary>A cached PDF (or thumbnail) file queued for loading, with the displays that wait for it.</summary>
        public class LoadingCachedPDF
        {
            public string url_ = "";
            public string folderName_ = "";
            public string fileName_ = "";
            public uint unixTime_;
            public int bankAssign_ = -1;
            public List<LoadEndDisplayPDF> loadEndDisplayList_ = new List<LoadEndDisplayPDF>();
        }

        /// <summary>A file queued for download; preDisplayReserve_ holds what to show once it is saved.</summary>
        public class PDFWebDownloadReserve
        {
            public string fullURL_;
            public string fileName_;
            public uint unixTime_;
            public string folderName_;
            public int bankAssign_;
            public LoadingCachedPDF preDisplayReserve_ = new LoadingCachedPDF();

            public PDFWebDownloadReserve(string url, string fileName, uint unixTime, string folderName, int bankAssign)
            {
                fullURL_ = url;
                fileName_ = fileName;
                unixTime_ = unixTime;
                folderName_ = folderName;
                bankAssign_ = bankAssign;
            }
        }

        public class PDFLoadTaskContext : CallbackContext
        {
            public LoadingCachedPDF loading_;
        }

        public class PDFSaveTaskContext : CallbackContext
        {
            public string fileName_;
            public string folderName_;
            public uint unixTime_;
            public byte[] savedByte_;
            public PDFWebDownloadReserve webDownloadReserve_;
        }

        /// <summary>What to do with a thumbnail file once it is loaded or downloaded.</summary>
        public abstract class FinishExecute
        {
            public abstract void Exec(IW_BridgeGimmick bridge, byte[] result, string fileName);
        }

        /// <summary>The thumbnail that asked for the file is shown by the loader; this puts it back under distance control.</summary>
        public class FinishExecute_LoadEnd : FinishExecute
        {
            private readonly IW_Thumbnail thumbnail_;

            public FinishExecute_LoadEnd(IW_Thumbnail thumbnail)
            {
                thumbnail_ = thumbnail;
            }

            public override void Exec(IW_BridgeGimmick bridge, byte[] result, string fileName)
            {
                if (thumbnail_ != null)
                {
                    bridge.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(thumbnail_.gameObject, false);
                }
            }
        }

        /// <summary>A file downloaded again under its old name: every thumbnail showing it takes the new texture.</summary>
        public class FinishExecute_Reload : FinishExecute
        {
            public override void Exec(IW_BridgeGimmick bridge, byte[] result, string fileName)
            {
                bridge.thumbnailTextureManager_.Unregist(fileName, true);
                foreach (var thumbnail in bridge.worldThumnails_)
                {
                    if (thumbnail != null && thumbnail.ThumbnailFileName == fileName)
                    {
                        bridge.MakeAndRegistNewThumbnailTexture(result, thumbnail);
                    }
                }
            }
        }

        /// <summary>A wildcard image: shown full screen once downloaded or loaded.</summary>
        public class ImageDownloadFinish : FinishExecute
        {
            public override void Exec(IW_BridgeGimmick bridge, byte[] result, string fileName)
            {
                var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                if (ImageConversion.LoadImage(texture, result))
                {
                    bridge.SetSingleImageView(texture);
                }
            }
        }

        [Serializable]
        private class ShutdownJSon
        {
            public int code;
            public string message;
        }

        public class LoadingCachedThumbnail
        {
            public string fileName_;
            public FinishExecute finish_;
            public IW_Thumbnail loadEndDisplayThumbnail_;
        }

        public class ThumbnailWebDownloadReserve
        {
            public string fullURL_;
            public string fileName_;
            public uint unixTime_;
            public FinishExecute finishExecute_;
            public IW_Thumbnail downloadOwner_;

            public ThumbnailWebDownloadReserve(string url, string fileName, uint unixTime, FinishExecute finish)
            {
                fullURL_ = url;
                fileName_ = fileName;
                unixTime_ = unixTime;
                finishExecute_ = finish;
            }
        }

        public class ThumbnailLoadTaskContext : CallbackContext
        {
            public LoadingCachedThumbnail loading_;
        }

        public class ThumbnailSaveTaskContext : CallbackContext
        {
            public string fileName_;
            public uint unixTime_;
            public byte[] savedByte_;
            public FinishExecute finish_;
            public ThumbnailWebDownloadReserve webDownloadReserve_;
        }

        public class ThumbnailScale
        {
            public Vector3 curRateScale = Vector3.one;
            public Vector3 initParentLossy_ = Vector3.one;
        }

        /// <summary>A web page shown on a mesh.</summary>
        public class PairWebView
        {
            public Delta.Webview.VuplexWebviewController VuplexWebviewController;
            public MeshRenderer refMesh_;
            public Delta.VtClient.Gimmick.AddOn.WebPage.WebPageDisplay.IW_WebPageDisplay refDisplay_;
            public float percent_;
            public bool Visible;

            public Vuplex.WebView.BaseWebViewPrefab GetWebViewPrefab()
            {
                return VuplexWebviewController == null ? null : VuplexWebviewController.VuplexWebviewPrefab;
            }

            public Vuplex.WebView.IWebView GetWebView()
            {
                return VuplexWebviewController == null ? null : VuplexWebviewController.Webview;
            }

            public void Destroy()
            {
                VuplexWebviewController?.Close();
            }
        }

        /// <summary>A selfie camera request kept until its avatar has loaded.</summary>
        public class SelfieAvatarSearchData
        {
            public IW_GimmickAction_SetSelfieCamera callSelfieAction_;
            public string callSelfieAvatarId_;
            public HumanBodyBones callSelfieAttach_;
            public HumanBodyBones callSelfieLockat_;
            public float callSelfieOffset_;

            public bool IsEnable { get { return callSelfieAction_ != null; } }

            public void Reset()
            {
                callSelfieAction_ = null;
            }
        }

        /// <summary>One save-data update waiting to be sent to mission/update.</summary>
        public class MissionUpdatorQueue
        {
            public int event_id;
            public int room_id;
            public string key;
            public string sub_key;
            public int point_type;
            public int point;
            public int point_limit;
            public int point_min_limit;
            public int update_limit;
            public IwSdk.Component.SaveData.IW_SaveData targetData_;
        }

        /// <summary>Entities asked of the server for one created object: the root and its children, matched by data size.</summary>
        public class REQUESTRIST_
        {
            public class ChildData
            {
                public ushort dataSize;
                public int recieverID;
                public SYNC_TYPE syncType;
                public bool isHolderSync;
            }

            public class WaitData
            {
                public ulong entityId;
                public ushort len;
            }

            public int actionListId_;
            public int anyId_;
            public ushort dataSize;
            public ulong EntityID;
            public List<ChildData> Childs = new List<ChildData>();
            public List<WaitData> Waits = new List<WaitData>();
            public IW_DynamicCreateObjectBase.DynamicObjectBuffer dynamicObjectBuffer;
        }

        /// <summary>A child's create packet that came before its parent.</summary>
        private class RecieveCreateData
        {
            public ulong EntityID;
            public byte[] data;
        }

        /// <summary>An inquiry waiting for its answer.</summary>
        private class WaitingInquiry
        {
            public uint WaitID;
            public string ResultJSON;
            public IW_GimmickAction_InquiryServer waitingAction_;
            public Action<string, IW_GimmickAction_InquiryServer, IW_CastType> function_;
            public IW_CastType CastType;

            public WaitingInquiry(uint waitId, IW_GimmickAction_InquiryServer action, Action<string, IW_GimmickAction_InquiryServer, IW_CastType> function, IW_CastType castType)
            {
                WaitID = waitId;
                waitingAction_ = action;
                function_ = function;
                CastType = castType;
            }
        }

        /// <summary>The PDF the full screen viewer shows.</summary>
        public class PDFFullScreenState
        {
            public IW_PDFDisplay display;
            public int assign;
            public int page;
        }

        /// <summary>A gimmick with its squared distance, for sorting.</summary>
        private class forsort
        {
            public float dis;
            public GameObject gobj;

            public forsort(float dis, GameObject gobj)
            {
                this.dis = dis;
                this.gobj = gobj;
            }

            public static bool CameraCheck(Plane[] planes, GameObject obj)
            {
                var renderer = obj.GetComponentInChildren<Renderer>();
                return renderer == null ? GeometryUtility.TestPlanesAABB(planes, new Bounds(obj.transform.position, Vector3.zero)) : GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
            }

            public static int Compare(forsort a, forsort b, bool descent)
            {
                return descent ? b.dis.CompareTo(a.dis) : a.dis.CompareTo(b.dis);
            }
        }

        public class GimmickHolderCheck
        {
            public IW_GimmickBase Gimmick;
            public IW_GimmickActionCluster[] Action;
            public List<ulong> Holder = new List<ulong>();
        }
    }
}
