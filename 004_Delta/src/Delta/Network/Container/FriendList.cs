/*
 * Requests friend/list with no parameters and defines CharacterListResponse, the reply shape that
 * the target and pending friend lists also parse into. Its __dat holds an array of CharacterData,
 * one for each character, with profile, avatar and relation flags.
 */
using System;
using UnityEngine;
using IwSdk.Component;

namespace Delta.Network.Container
{
    public class FriendListContainer : MonoBehaviour
    {
        public const string URL = "friend/list";

        public static CharacterListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CharacterListResponse>(json);
        }

        public static BaseRequestData GetRequestData()
        {
            return new BaseRequestData();
        }
    }

    [Serializable]
    public class CharacterListResponse : BaseResponse
    {
        public CharacterListData __dat;
    }

    [Serializable]
    public class CharacterListData
    {
        /// <summary>
        /// Read from the characterList key, with entries kept in the order the reply lists them.
        /// </summary>
        public CharacterData[] characterList;
    }

    [Serializable]
    public class CharacterData
    {
        public string characterUuid = "1234-5678-1234-5678";
        public int characterId = 0;
        public string name = "NO_NAME";
        public int gender = 0;
        public string profile = "profile";
        public string comment = "";
        public string avatarBinaryCode = "";
        public string avatarDetail = "";
        public int friendPublicStatus = 0;
        public int friendStatus = 0;
        public bool isBlocked = false;
        public bool isMuted = false;
        public bool isFavorite = false;
        public bool isOnline = false;
        public bool isOfficial = false;
    }
}
