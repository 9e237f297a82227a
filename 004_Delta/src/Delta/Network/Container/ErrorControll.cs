using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class ErrorControll
    {
        /// <summary>
        /// ==============================================
        /// モデル設定：レスポンス
        /// ==============================================
        /// </summary>
        public static ErrorRespone GetResponse(string json)
        {
            return JsonUtility.FromJson<ErrorRespone>(json);
        }
    }

    [Serializable]
    public class ErrorRespone
    {
        public ErrorContainer __err;
    }
    [Serializable]
    public class ErrorContainer
    {
        public int errCode;
        public string errMsg;
        public int errVar;
        public ErrLoc errLoc;
    }

    [Serializable]
    public class ErrLoc
    {
        public string file;
        public int line;
        /// <summary>
        /// The @ prefix lets the field be named class, so it matches the JSON key "class".
        /// </summary>
        public string @class;  //class　はキーワードとして使われているので
        public string function;
    }
}
