/*
 * Stores PDF entries and the state of the viewer, and writes the embedded PDF bytes to files.
 * CallDeployWorldUploadData finds the world static object by name and runs DeployWorldUploadData
 * on its bank. That method rebuilds the deploy folder from scratch and writes one file per entry
 * that has byte data. AppendBank sets the URL and save flag at a given index, growing the list
 * when needed. SetCurrentDisplay records which PDF and page are shown, and the getters read those
 * values back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.World
{
    public class IW_PDFBank : MonoBehaviour
    {
        // 保存ファイル
        [Serializable]
        public class FileBuffer
        {
            /// <summary>
            /// fileName_ is not used by anything in this class; the deployed file is named after
            /// buff_ instead.
            /// </summary>
            [SerializeField]
            public string fileName_ = null;

            // ダウンロードしたPDFファイルの保持先
            [SerializeField]
            public string path_ = null;

            // バイナリデータ
            [SerializeField]
            public TextAsset buff_ = null;

            // 保存状態
            [SerializeField]
            public bool saveOK_ = false;
        };

        [SerializeField]
        public List<FileBuffer> PDFList_ = new List<FileBuffer>();

        [SerializeField]
        private GameObject viewerReceiver_;
        private bool isDisplayed_ = false;
        private int currentPDFIndex_ = 0;
        private int currentPage_ = 0;
        private int maxPage_ = 0;

        public GameObject ViewerReceiver
        {
            get { return viewerReceiver_; }
        }

        /// <summary>
        /// Stores the values as given without any range check against PDFList_ or maxPage.
        /// </summary>
        public void SetCurrentDisplay(bool display, int pdfIndex, int page, int maxPage)
        {
            isDisplayed_ = display;
            currentPDFIndex_ = pdfIndex;
            currentPage_ = page;
            maxPage_ = maxPage;
        }
        public bool IsDisplayed()
        {
            return isDisplayed_;
        }

        public int CurrentPDF()
        {
            return currentPDFIndex_;
        }
        public int CurrentPage()
        {
            return currentPage_;
        }
        public int MaxPage()
        {
            return maxPage_;
        }
        /// <summary>
        /// Both folder names are "PDF"; only DEPLOY_DATA_FOLDER_NAME is used here.
        /// </summary>
        public const string UPLOAD_PDF_FOLDER_NAME = "PDF";
        public const string DEPLOY_DATA_FOLDER_NAME = "PDF";

        public static string DeployPDFFilePath
        {
            get
            {
                // Result is persistentDataPath followed by "/PDF/", ending with a slash so file
                // names can be appended directly.
                return Application.persistentDataPath + @"/" + DEPLOY_DATA_FOLDER_NAME + @"/";
            }
        }

        public static void CallDeployWorldUploadData()
        {
            // If no object with that name exists, or it has no IW_PDFBank, nothing is deployed and
            // no error is reported.
            var obj = GameObject.Find(IW_BinaryConstant.IW_WORLD_STATIC_OBJECT);
            if (obj != null)
            {
                var pdf = obj.GetComponent<Component.Gimmick.World.IW_PDFBank>();
                if (pdf != null)
                {
                    pdf.DeployWorldUploadData();
                }
            }
        }
        private void DeployWorldUploadData()
        {
            // 配置先
            string deployFilePath = DeployPDFFilePath;

            // Deleting the folder recursively first removes files from earlier deployments, so
            // afterwards the folder holds only files for the current list.
            if (Directory.Exists(deployFilePath))
            {
                Directory.Delete(deployFilePath, true);
            }
            Directory.CreateDirectory(deployFilePath);

            foreach (var buffer in PDFList_)
            {
                // Entries without a TextAsset are skipped, such as those AppendBank creates with
                // only a URL.
                if (buffer != null && buffer.buff_ != null)
                {
                    // 名前の作成
                    string path = buffer.buff_.name;
                    path += ".pdf";
                    var stream = File.Create(deployFilePath + path, buffer.buff_.bytes.Length);
                    if (stream != null)
                    {
                        stream.Write(buffer.buff_.bytes, 0, buffer.buff_.bytes.Length);
                        stream.Close();
                    }
                }
            }
        }
        public void AppendBank(int position, string url, bool save)
        {
            // nullがないか
            if (PDFList_ == null)
            {
                Debug.LogError("PDFListが存在しません");
                return;
            }

            // 追加範囲のチェック
            if (PDFList_.Count <= position)
            {
                // Example: with Count 2 and position 4, empty entries are added at indices 2 and
                // 3, and index 4 gets the URL and save flag, giving Count 5.
                for (int i = PDFList_.Count; i <= position; i++)
                {
                    FileBuffer buffer = new FileBuffer();
                    if (position == i)
                    {
                        buffer.path_ = url;
                        buffer.saveOK_ = save;
                    }
                    PDFList_.Add(buffer);
                }
            }
            else
            {
                // For an existing entry, only path_ and saveOK_ are overwritten; a negative
                // position reaches this branch and the indexer throws ArgumentOutOfRangeException.
                PDFList_[position].path_ = url;
                PDFList_[position].saveOK_ = save;
            }
        }
    }
}
