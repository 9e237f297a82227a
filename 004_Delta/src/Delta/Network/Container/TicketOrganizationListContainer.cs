/*
 * Fetches the organization-managed ticket list. Request builds the character_uuid and
 * device_platform fields and sends them to ticket/organization_list through WebRequestManager. On
 * success it parses the manager's shared JsonText into a TicketOrganizationListResponse for the
 * success action. Failure goes unchanged to the caller. The response reuses EventTicketInfoData,
 * the same four-array payload as the bought-ticket list.
 */
using Delta.Network.WebRequest;
using UnityEngine;
using System;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    /// <summary>
    /// チケットの団体管理一覧取得
    /// </summary>
    public class TicketOrganizationListContainer
    {
        public const string URL = "ticket/organization_list";

        /// <summary>
        /// JsonText の変換
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static TicketOrganizationListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<TicketOrganizationListResponse>(json);
        }

        /// <summary>
        /// リクエスト用データの生成
        /// </summary>
        /// <param name="character_uuid"></param>
        /// <param name="device_platform"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(string character_uuid, int device_platform)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("character_uuid", character_uuid);
            requestData.AddField("device_platform", device_platform);

            return requestData;
        }

        /// <summary>
        /// サーバーに有料部屋一覧をリクエスト
        /// </summary>
        public static void Request(
            string character_uuid,
            int device_platform,
            Action<TicketOrganizationListResponse> success,
            Action<int, ErrorContainer> failure)
        {
            // Unlike the bought-list request, no product_name is added, so the body holds only the
            // uuid and the platform. The lambda reads JsonText when it fires.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL,
                WebRequestManager.ReceiveType.Json, GetRequestData(character_uuid, device_platform),
            () =>
            {
                var response = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // A null success action is skipped after parsing.
                success?.Invoke(response);
            }, failure);
        }
    }

    [System.Serializable]
    public class TicketOrganizationListResponse : BaseResponse
    {
        public EventTicketInfoData __dat;
    }
}
