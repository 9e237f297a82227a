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

        /// <summary>Error codes the client handles by name (share errors are the 3000s, as the web API stand-in answers them).</summary>
        public static class ErrorCode
        {
            public const int Share_StartSharePdfContent_ShareOnlyOne = 3001;
        }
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
