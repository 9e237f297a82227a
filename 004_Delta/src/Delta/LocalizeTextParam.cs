/*
 * Serializable list pairing each label with an array of text strings.
 */
using UnityEngine;
using System;

namespace Delta
{
    [Serializable]
    public class LocalizeTextParam
    {
        public Data[] datas;

        [Serializable]
        public class Data
        {
            public string label;
            public string[] texts;
        }
    }
}
