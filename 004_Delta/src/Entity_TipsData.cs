/*
 * ScriptableObject asset that holds a serialized list of tips, each with a title, an info text and
 * an image reference string.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity_TipsData : ScriptableObject
{
    [System.Serializable]
    public class Param
    {
        public string Title;     //タイトル
        public string Info;      //情報
        public string Image;    //Tips表示画像
    }
    public List<Param> param = new List<Param>();
}
