/*
 * Serializable data holders: FileValue records a file name, version number and type code, all set
 * by its constructor, and FileManageData groups a sequence ID with a list of string keys and a
 * list of FileValue entries.
 */
using System;
using System.Collections.Generic;

namespace IwSdk.Common
{
    [System.Serializable]
    public class  FileValue
    {
        public int versionId_;
        public int fileType_;
        public string fileName_ = "";

        public FileValue(string nm, int version, int tp)
        {
            fileName_ = nm;
            versionId_ = version;
            fileType_ = tp;
        }
    }

#region 管理データクラス・サーバダウンリストマネージャが、親（所有側）になっている

    [System.Serializable]
    public class FileManageData
    {
        public ulong fileSequenceID_ = 0;
        /// <summary>
        /// Neither list is created here, so both stay null until something assigns them.
        /// </summary>
        public List<string> keys_;
        public List<FileValue> values_;
    }

#endregion
}
