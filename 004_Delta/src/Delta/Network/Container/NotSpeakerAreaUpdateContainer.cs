/*
 * Sends the current room's voice-chat area edits to the gimmick update endpoint and parses the
 * reply into NotSpeakerAreaUpdateResponse.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class NotSpeakerAreaUpdateContainer : MonoBehaviour
    {
        public const string URL = "gimmick_content/voice_chat/update";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static NotSpeakerAreaUpdateResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<NotSpeakerAreaUpdateResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <param name="nsaelist">一時防音変更編集情報</param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData( NotSpeakerAreaEditList nsaelist )
        {
            var data = new BaseRequestData();
            // The room ID comes from the RoomInfoManager singleton and is cast to int, so room
            // info has to be loaded before this is called.
            data.AddField( "room_id", (int)SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId );
            // A null list leaves out voice_chat_data and sends only room_id; otherwise the list is
            // sent as JSON such as {"list":[{"gimmick_name":"a","gimmickId":3,"is_enable":0}]}.
            if( nsaelist != null )
            {
                string msg = JsonUtility.ToJson( nsaelist );
                data.AddField( "voice_chat_data", msg );
            }
            return data;
        }
    }
}
