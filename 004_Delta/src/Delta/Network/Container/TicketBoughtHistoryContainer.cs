/*
 * Fetches a character's ticket purchase history. GetRequestData builds the character_uuid and
 * device_platform fields, and StartRequest sends them to ticket/bought_history expecting JSON. On
 * success the callback parses the manager's shared JsonText with GetResponse and hands the
 * TicketBoughtHistoryResponse to the caller. Failures go straight to the caller's failure action.
 * The payload is a TicketInfo array carrying price, stock, sale counts, a date window and a stock
 * display flag.
 */
using System;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// 購入履歴
    /// </summary>
    public class TicketBoughtHistoryContainer
    {
        public const string URL = "ticket/bought_history";

        /// <summary>
        /// JsonText の変換
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static TicketBoughtHistoryResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<TicketBoughtHistoryResponse>(json);
        }

        public static BaseRequestData GetRequestData(string character_uuid, int device_platform)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("character_uuid", character_uuid);
            requestData.AddField("device_platform", device_platform);

            return requestData;
        }

        /// <summary>
        /// サーバーにチケットの購入履歴をリクエスト
        /// </summary>
        public static void Request(
            string character_uuid,
            int device_platform,
            Action<TicketBoughtHistoryResponse> success,
            Action<int, ErrorContainer> failure)
        {
            // The success lambda reads JsonText when it is invoked, so it relies on the manager
            // still holding this request's body at that moment.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL,
                WebRequestManager.ReceiveType.Json, GetRequestData(character_uuid, device_platform),
            () =>
            {
                var response = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // A null success action is allowed; the reply is then parsed and dropped.
                success?.Invoke(response);
            }, failure);
        }
    }

    [System.Serializable]
    public class TicketBoughtHistoryResponse : BaseResponse
    {
        public TicketInfoData __dat;
    }

    [System.Serializable]
    public class TicketInfoData
    {
        public TicketInfo[] ticketHistoryInfos;
    }

    /// <summary>
    /// チケット情報
    /// </summary>
    [System.Serializable]
    public class TicketInfo
    {
        public int ticketId;         // チケットID
        public string ticketName;    // チケット名
        public int price;            // 価格
        public int stock;            // 在庫
        public int sold;             // 販売済み
        public int subscription;     // 販売件数
        /// <summary>
        /// Both dates stay strings as received; nothing here parses them.
        /// </summary>
        public string startDate;     // 購入可能期間（開始）
        public string endDate;       // 購入可能期間（終了）
        public int type;             // 課金区分
        public bool isStockDisplay;  // 在庫数表示可否のフラグ
    }
}
