/*
 * Describes the check_maintenance call. It sends only the common fields that BaseRequestData adds
 * and parses the reply into CheckMaintenanceResponse. CheckMaintenanceData has no fields, so the
 * maintenance state and its start and end values are read from the shared __bas part. Being a
 * static class, it cannot be instantiated.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    /// <summary>
    /// CheckMaintenance
    /// </summary>
    public static class CheckMaintenanceContainer
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "check_maintenance";

        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static CheckMaintenanceResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CheckMaintenanceResponse>(json);
        }

        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData()
        {
            BaseRequestData data = new BaseRequestData();
            return data;
        }
    }

    /// <summary>
    /// CheckMaintenanceResponse
    /// </summary>
    [System.Serializable]
    public class CheckMaintenanceResponse : BaseResponse
    {
        /// <summary>
        /// CheckMaintenanceData
        /// </summary>
        public CheckMaintenanceData __dat;
    }
    /// <summary>
    /// CheckMaintenanceData
    /// </summary>
    [System.Serializable]
    public class CheckMaintenanceData
    {
    }
}
