/*
 * Requests the content list for a room's gimmicks. Given a gimmick name, it also finds or rewrites
 * that gimmick's PDF entry in the list cached on ShareContentManager. Both lookup methods follow
 * the same path: resolve the gimmick's thumbnail, read the PDF URL from its local-notify action,
 * find the first gimmickPdf entry with that name, then find the content whose download URL, built
 * from the resource URL and its path, equals that URL. While the cache is null, both methods do
 * nothing.
 */
using UnityEngine;
using IwSdk.Component;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu.ShareContent;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick.Gadget;

namespace Delta.Network.Container
{
    public class GimmickContentListContainer : MonoBehaviour
    {
        public static string URL = "/gimmick_content/list";

        public static GimmickContentListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentListResponse>(json);
        }

        public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, int roomId)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("device_password", devicePassword);
            requestData.AddField("device_location", deviceLocation);
            requestData.AddField("room_id", roomId);
            return requestData;
        }

        /// <summary>
        /// Returns null when the thumbnail or the cache is missing, when no gimmickPdf entry has
        /// the name, or when no content's URL matches. Only the first entry with the name is
        /// searched.
        /// </summary>
        public static GimmickPdfContentInfo GetTargetPdfContentInfo(string gimmickName)
        {
            GimmickPdfContentInfo pdfContentInfo = null;
            GimmickContentListResponse res = SingletonMonoBehaviour<ShareContentManager>.Instance.gimmickContentListResponseCache;
            string resourceUrl = WebRequestManager.GetResourceURL();
            IW_Thumbnail thumbnail = IW_BridgeGimmick.instance.GetTargetThumbnail(gimmickName);
            if (thumbnail != null && res != null)
            {
                string url;
                int num, num2, num3;
                IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify thumbnailLocalNotify = IW_BridgeGimmick.instance.GetTargetThumbnailLocalNotify(thumbnail.GimmickName);
                // Only the URL is used; the three integer outputs are ignored.
                thumbnailLocalNotify.GetPDFURL(out url, out num, out num2, out num3);

                foreach (GimmickContentListInfo gimmickContentListInfo in res.__dat.gimmickPdf)
                {
                    if (gimmickContentListInfo.gimmickName == gimmickName)
                    {
                        foreach (GimmickPdfContentInfo contentInfo in gimmickContentListInfo.gimmickPdfContentList)
                        {
                            // Example: with resource URL R and path "a.pdf", the candidate is R +
                            // "gimmick_content/download/pdf/a.pdf", and it must equal the notify
                            // URL exactly.
                            if (resourceUrl + "gimmick_content/download/pdf/" + contentInfo.path == url)
                            {
                                pdfContentInfo = contentInfo;
                                break;
                            }
                        }

                        break;
                    }
                }
            }
            return pdfContentInfo;
        }

        /// <summary>
        /// Copies all eleven fields of info into the matched cached entry in place, so later reads
        /// of the cache, GetTargetPdfContentInfo included, see the new values. Nothing is sent to
        /// the server, and nothing changes if no entry matches.
        /// </summary>
        public static void OverrideTargetPdfContentInfo(GimmickPdfContentInfo info, string gimmickName)
        {
            GimmickContentListResponse res = SingletonMonoBehaviour<ShareContentManager>.Instance.gimmickContentListResponseCache;
            string resourceUrl = WebRequestManager.GetResourceURL();
            IW_Thumbnail thumbnail = IW_BridgeGimmick.instance.GetTargetThumbnail(gimmickName);
            if (thumbnail != null && res != null)
            {
                string url;
                int num, num2, num3;
                IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify thumbnailLocalNotify = IW_BridgeGimmick.instance.GetTargetThumbnailLocalNotify(thumbnail.GimmickName);
                thumbnailLocalNotify.GetPDFURL(out url, out num, out num2, out num3);

                foreach (GimmickContentListInfo gimmickContentListInfo in res.__dat.gimmickPdf)
                {
                    if (gimmickContentListInfo.gimmickName == gimmickName)
                    {
                        foreach (GimmickPdfContentInfo contentInfo in gimmickContentListInfo.gimmickPdfContentList)
                        {
                            if (resourceUrl + "gimmick_content/download/pdf/" + contentInfo.path == url)
                            {
                                contentInfo.contentNumber = info.contentNumber;
                                contentInfo.thumbnailNumber = info.thumbnailNumber;
                                contentInfo.fileName = info.fileName;
                                // Because path is overwritten too, a later lookup finds this entry
                                // only if the thumbnail's PDF URL points at the new path.
                                contentInfo.path = info.path;
                                contentInfo.thumbnailFileName = info.thumbnailFileName;
                                contentInfo.thumbnailPath = info.thumbnailPath;
                                contentInfo.isPdfDownload = info.isPdfDownload;
                                contentInfo.isPdfSync = info.isPdfSync;
                                contentInfo.isPdfSyncAvailableToAllUsers = info.isPdfSyncAvailableToAllUsers;
                                contentInfo.pageNumber = info.pageNumber;
                                contentInfo.pageScale = info.pageScale;

                                break;
                            }
                        }

                        // The outer loop stops at the first entry with the name, even when none of
                        // its contents matched.
                        break;
                    }
                }
            }
        }
    }
}
