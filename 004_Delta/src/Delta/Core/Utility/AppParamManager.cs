/*
 * Reads the app parameters for the configured project once from a JSON file next to the project's
 * data folder, then answers company-name and product-name lookups for a build mode. Initialize
 * marks itself done before reading, so if the file is missing it is not retried, appParam stays
 * null, and both getters return null.
 */
namespace Delta.Core.Utility
{
    using System.IO;
    using UnityEngine;

    public class AppParamManager : Singleton<AppParamManager>
    {
        private bool initialized_ = false;
        private AppParam appParam_ = null;

        public bool initialized
        {
            get { return initialized_; }
            private set { initialized_ = value; }
        }
        public AppParam appParam
        {
            get { return appParam_; }
        }

        public void Initialize()
        {
            if (!initialized)
            {
                initialized = true;

                // Resolves to "<dataPath>/../ProjectParams/Data/AppParam_<projectId>.json", one
                // level above the data folder.
                string path = string.Format("{0}/../ProjectParams/Data/AppParam_{1}.json", Application.dataPath, AppConfig.projectId.ToString());
                if (File.Exists(path))
                {
                    var sr = new StreamReader(path, false);
                    string readDatas = sr.ReadToEnd();
                    // JsonUtility fills an AppParam object from the whole file contents.
                    appParam_ = JsonUtility.FromJson<AppParam>(readDatas);
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Returns null if the parameters were not loaded or if GetData finds no entry for this
        /// project id and build mode.
        /// </summary>
        public string CompanyName(string buildMode)
        {
            if (appParam != null)
            {
                AppParam.Data appData = appParam.GetData(AppConfig.projectId.ToString(), buildMode);
                if (appData != null)
                {
                    return appData.companyName;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as CompanyName, but returns the product name.
        /// </summary>
        public string ProductName(string buildMode)
        {
            if (appParam != null)
            {
                AppParam.Data appData = appParam.GetData(AppConfig.projectId.ToString(), buildMode);
                if (appData != null)
                {
                    return appData.productName;
                }
            }
            return null;
        }
    }
}
