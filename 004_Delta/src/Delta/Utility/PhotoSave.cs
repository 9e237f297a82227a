using Delta.Network.Master;
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Delta.Utility
{
    using Ui.Common;
    using Core.Language;
    using Core.Utility;

    public class PhotoSave : Core.Utility.SingletonMonoBehaviour<PhotoSave>
    {
        public string saveDir = "XRCloud/Photo";

        public string fileNameTemplate = "yyyy-MM-dd-HH-mm-ss";

        public string fileNamePrefix_Delta = "-{0}-XR_CLOUD";

        public string FileName;

        public DateTime prevSaveTime = default;

        public int sameTimeSaveCount = default;

        void Start()
        {
            prevSaveTime = DateTime.Now;
            string myDocumentsPath = "";
#if UNITY_EDITOR || (!UNITY_IOS && UNITY_STANDALONE)  || UNITY_ANDROID
            myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            saveDir = Path.Combine(myDocumentsPath + "/" + saveDir + "/");
#elif UNITY_IOS
            saveDir = Path.Combine(Application.temporaryCachePath + "/" + saveDir + "/");
#endif
            Debug.Log("photo save directory : " + saveDir);
            CreateSaveDir();

            DontDestroyOnLoad(this);
        }

        public void Save(Texture2D image, Action<bool, string, string> onSavedCallback = null)
        {
            if (image == null)
            {
                return;
            }

            if (!CreateSaveDir())
            {
                ShowErrorPopup(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_1_1"),
                       Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_1_2"));
            }
            else
            {
                Save_Impl(image, onSavedCallback);
            }
        }

        string GetUniqueFileName()
        {
            DateTime now = DateTime.Now;

            if(prevSaveTime.ToString() == now.ToString())
            {                
                sameTimeSaveCount += 1;
            }
            else
            {
                sameTimeSaveCount = 0;
            }

            prevSaveTime = now;

            string fileNameJustNow = string.Format(now.ToString(fileNameTemplate) + fileNamePrefix_Delta, string.Format("{0:00}",sameTimeSaveCount)) + ".png";
            return fileNameJustNow;
        }

        async void Save_Impl(Texture2D image, Action<bool, string, string> onSavedCallback)
        {
            byte[] bytes = await AsyncEncodeToPNG(image);

            string fileName = GetUniqueFileName();
            FileName = fileName;

            Debug.Log($"{fileName}");            

            string filePath = saveDir;

            Action<bool, string> onSaved = (isSucceeded, file) =>
            {
                if (!isSucceeded)
                {
                    //시도한 파일 경로
                    Debug.LogError("failed save:" + file);
                }

                onSavedCallback?.Invoke(isSucceeded, saveDir, fileName);
            };

            onSaved += (isSucceeded, file) =>
            {
                if(isSucceeded)
                {
                    return;
                }

                ShowErrorPopup(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_3_1"),
                       Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_3_2"));
            };
            AsyncSave(fileName, filePath, bytes, onSaved);
        }

        private static async Task<byte[]> AsyncEncodeToPNG(Texture2D image)
        {
            var rawTexData = image.GetRawTextureData();
            var format = image.graphicsFormat;
            uint width = (uint)image.width;
            uint height = (uint)image.height;

            if (Core.Utility.AppConfig.colorSpaceSettingType == Core.Utility.AppConfig.ColorSpaceSettingType.Linear)
            {
                format = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm;
            }

            return await Task.Run(() => ImageConversion.EncodeArrayToPNG(rawTexData, format, width, height));
        }

        private void AsyncSave(string fileName, string fileDir, byte[] data, Action<bool, string> onSavedCallback)
        {
            new SaveTask(fileName, fileDir, data, onSavedCallback);
        }

        void ShowErrorPopup(string title, string body)
        {
            PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
            popup.Initialize(title, body, null, null, true);
        }

        bool CreateSaveDir()
        {
            var myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            if (string.IsNullOrEmpty(myDocumentsPath))
            {
                return false;
            }

            if (Directory.Exists(saveDir))
            {
                return true;
            }

            bool success = true;
            try
            {
                Directory.CreateDirectory(saveDir);
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }
    }    
}
