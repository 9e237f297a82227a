/*
 * Keeps dummy-client settings in a JSON file at
 * Application.dataPath/saveDirectory/<webType>/dummySettingFileName, so each ConnectURLtype has
 * its own file. Awake, skipped in batch mode, loads that file and on first run writes the defaults
 * and loads again. OnGUI draws the left-third settings panel: type buttons switch
 * settingData.webType, load or create that type's file and then call accountLogin.LoginSetting;
 * the text fields hold raw strings that are parsed into settingData only when the write button is
 * pressed; the load button rereads the file. Type switching and loading are refused while
 * DummyTest reports isConnection.
 */
using Delta.Network.WebRequest;
using System;
using System.IO;
using UnityEngine;

namespace Delta.DummyClient
{
    public class DummyJsonData : MonoBehaviour
    {
        /// <summary>
        /// Recomputed by FilePathSetting from the current webType before every read and write.
        /// </summary>
        private string directory;
        private string dummySettingFilePath;

        public string saveDirectory = "DummyData";
        public string dummySettingFileName = "dummySetting.json";

        public DummyTest dummyTest;
        public DummyAccountLogin accountLogin;

        /// <summary>
        /// Excluded from Unity serialization, so its values come from the class defaults and then
        /// the JSON file.
        /// </summary>
        [NonSerialized]
        public DummySettingData settingData = new DummySettingData();

        [SerializeField]
        public class DummySettingData
        {
            public WebRequestManager.ConnectURLtype webType;
            /// <summary>
            /// Unsigned, so negative text fails to parse when writing.
            /// </summary>
            public UInt32 timeout_msec = 20000;
            public int num = 3;
            public Vector3 spawnPoint;
            public float height = 1.5f;
            public float spawnThreshold = 1f;
            public float spawnGridSize = 1f;
        }

        /// <summary>
        /// Raw text per field, so partial input survives between GUI events; values are parsed only
        /// when writing.
        /// </summary>
        struct GUIFieldTexts
        {
            public string timeout;
            public string num;
            public string pos_x;
            public string pos_y;
            public string pos_z;
            public string height;
            public string spawnThreshold;
            public string spawnGridSize;
        }

        private GUIFieldTexts guiFieldTexts;

        /// <summary>
        /// In batch mode no file is touched and settingData keeps its class defaults.
        /// </summary>
        void Awake()
        {
            if (Application.isBatchMode == false)
            {
                if (JsonLoad() == false)
                {
                    JsonWrite();
                    JsonLoad();
                }
            }
        }

        /// <summary>
        /// ディレクトリとパスを登録
        /// ↑動的最適化のため、WebType解決後に呼ぶこと
        /// </summary>
        private void FilePathSetting()
        {
            // For example dataPath/DummyData/<webType name>/dummySetting.json, one folder per
            // connection type.
            directory = Application.dataPath + "/" + this.saveDirectory + "/" + settingData.webType.ToString();
            dummySettingFilePath = directory + "/" + dummySettingFileName;
        }

        /// <summary>
        ///　設定書き込み
        /// </summary>
        private void JsonWrite()
        {
            FilePathSetting();

            if (!Directory.Exists(directory))
            {
                // CreateDirectory also creates the missing parent folders.
                Directory.CreateDirectory(directory);
            }

            // Written without pretty printing, so the file is one line.
            string json = JsonUtility.ToJson(settingData);//変換jsonの書き込み
            // Overwrites any existing file for this type.
            File.WriteAllText(dummySettingFilePath, json);

            Debug.Log(" 書き込みしました。 ディレクトリ : " + dummySettingFilePath);
        }

        /// <summary>
        /// jsonファイルロード
        /// </summary>
        private bool JsonLoad()
        {
            FilePathSetting();

            bool DirectoryCheck = Directory.Exists(directory);
            bool FileCheck = File.Exists(dummySettingFilePath);
            // Returns false before touching settingData or the text fields, so callers keep their
            // current values and may write them as the new type's file.
            if (!DirectoryCheck || !FileCheck)
            {
                if (!DirectoryCheck)
                {
                    Debug.Log("ディレクトリがありません : " + directory);
                }

                if (!FileCheck)
                {
                    Debug.Log("ファイルがありません : " + dummySettingFilePath);
                }

                return false;
            }

            string json = File.ReadAllText(dummySettingFilePath);

            // Fields absent from the JSON keep their current values instead of being reset.
            JsonUtility.FromJsonOverwrite(json, settingData);

            Debug.Log(" 読み込みました。 ディレクトリ : " + dummySettingFilePath);

            // The text fields are only refreshed on a successful load; the first-run write in
            // Awake is followed by a load so that they are filled.
            guiFieldTexts.timeout = settingData.timeout_msec.ToString();
            guiFieldTexts.num = settingData.num.ToString();
            guiFieldTexts.pos_x = settingData.spawnPoint.x.ToString();
            guiFieldTexts.pos_y = settingData.spawnPoint.y.ToString();
            guiFieldTexts.pos_z = settingData.spawnPoint.z.ToString();
            guiFieldTexts.height = settingData.height.ToString();
            guiFieldTexts.spawnThreshold = settingData.spawnThreshold.ToString();
            guiFieldTexts.spawnGridSize = settingData.spawnGridSize.ToString();

            return true;
        }

        /// <summary>
        /// Draws at x 10 with a third of the screen width, to the left of the DummyGUI panel.
        /// </summary>
        void OnGUI()
        {
            float width = Screen.width / 3;
            float height = 355;

            // GUI全体の範囲を確保する
            GUI.BeginGroup(new Rect(10, 10, width, height));

            // GUIの全体の外観を作る
            GUI.Box(new Rect(0, 0, width, height), "");
            GUI.Box(new Rect(10, 10, width - 20, 30), "SettingJsonData");

            // GUIの全体の範囲を確保する
            GUI.BeginGroup(new Rect(0, 50, width, height - 50)); // GUI全体の範囲を確保する

            GUI.Box(new Rect(0, 0, width, height - 50), "");//GUIの全体の外観を作る

            // Labels are 130 px wide at x 10; fields start at x 150 and stretch to 10 px short of
            // the panel edge.
            float item_width_2 = 150;
            float posX_2 = 10;
            float left_item_width_2 = 130;
            float right_item_width_2 = width - item_width_2 - 10;
            float posY_2 = 10;

            // 設定環境ラベル
            GUI.Label(new Rect(posX_2, posY_2, width - 10, 30), "設定環境：" + settingData.webType.ToString());
            posY_2 += 20;

            // Typeボタン
            for (int num = 0; num < Enum.GetNames(typeof(WebRequestManager.ConnectURLtype)).Length; num++)
            {
                if (GUI.Button(new Rect(posX_2 + (num * 60), posY_2, 50, 30), Enum.GetName(typeof(WebRequestManager.ConnectURLtype), num)))
                {
                    // Both groups must be closed before returning, because Begin and End calls
                    // have to balance within each GUI event.
                    if (dummyTest && dummyTest.isConnection)
                    {
                        Debug.Log("一度接続を切断してください");
                        GUI.EndGroup();
                        GUI.EndGroup();
                        return;
                    }
                    settingData.webType = (WebRequestManager.ConnectURLtype)Enum.ToObject(typeof(WebRequestManager.ConnectURLtype), num);
                    // If the chosen type has no file yet, the values currently shown, now tagged
                    // with the new webType, become its first file.
                    if (JsonLoad() == false)
                    {
                        //URLデータを書き換えて保存
                        JsonWrite();
                    }

                    //リロード　再読み込み
                    if (JsonLoad())
                    {
                        if (accountLogin != null)
                            accountLogin.LoginSetting();
                    }
                }
            }

            //タイムアウト
            GUI.Label(new Rect(posX_2, posY_2 += 35, left_item_width_2, 30), "タイムアウト時間");
            guiFieldTexts.timeout = GUI.TextField(new Rect(item_width_2, posY_2, right_item_width_2, 30), guiFieldTexts.timeout);

            //人数
            GUI.Label(new Rect(posX_2, posY_2 += 35, left_item_width_2, 30), "接続数");
            guiFieldTexts.num = GUI.TextField(new Rect(item_width_2, posY_2, right_item_width_2, 30), guiFieldTexts.num);

            //低位置
            GUI.Label(new Rect(posX_2, posY_2 += 35, width - 10, 30), "アプリ側へ送る座標");
            GUI.Label(new Rect(180, posY_2 - 3, 200, 50), "初めに入るワールドID ※0はデフォルト");
            GUI.Label(new Rect(10, posY_2 += 30, 30, 30), "x");
            guiFieldTexts.pos_x = GUI.TextField(new Rect(20, posY_2, 40, 30), guiFieldTexts.pos_x);
            GUI.Label(new Rect(70, posY_2, 30, 30), "y");
            guiFieldTexts.pos_y = GUI.TextField(new Rect(80, posY_2, 40, 30), guiFieldTexts.pos_y);
            GUI.Label(new Rect(130, posY_2, 30, 30), "z");
            guiFieldTexts.pos_z = GUI.TextField(new Rect(140, posY_2, 40, 30), guiFieldTexts.pos_z);

            GUI.Label(new Rect(posX_2, posY_2 += 35, 200, 50), "アバター身長");
            guiFieldTexts.height = GUI.TextField(new Rect(90, posY_2, 30, 30), guiFieldTexts.height);

            GUI.Label(new Rect(140, posY_2, 200, 50), "座標のランダム上限");
            guiFieldTexts.spawnThreshold = GUI.TextField(new Rect(260, posY_2, 50, 30), guiFieldTexts.spawnThreshold);
            GUI.Label(new Rect(posX_2, posY_2 += 35, 200, 50), "生成位置間隔");
            guiFieldTexts.spawnGridSize = GUI.TextField(new Rect(90, posY_2, 30, 30), guiFieldTexts.spawnGridSize);

            //データ書き込み
            if (GUI.Button(new Rect(5, posY_2 += 35, 130, 30), "Json書き込み"))
            {
                // 値に文字入力なしでパースが行われない場合、初期値はゼロになる。
                UInt32 timeout;
                if (UInt32.TryParse(guiFieldTexts.timeout, out timeout) == false)
                {
                    ConvertLog(false, "タイムアウト時間");
                }
                settingData.timeout_msec = timeout;
                int num;
                if (int.TryParse(guiFieldTexts.num, out num) == false)
                {
                    ConvertLog(false, "接続数");
                }
                settingData.num = num;
                float pos_x;
                if (float.TryParse(guiFieldTexts.pos_x, out pos_x) == false)
                {
                    ConvertLog(false, "スポーン座標 X");
                }
                settingData.spawnPoint.x = pos_x;
                float pos_y;
                if (float.TryParse(guiFieldTexts.pos_y, out pos_y) == false)
                {
                    ConvertLog(false, "スポーン座標 Y");
                }
                settingData.spawnPoint.y = pos_y;
                float pos_z;
                if (float.TryParse(guiFieldTexts.pos_z, out pos_z) == false)
                {
                    ConvertLog(false, "スポーン座標 Z");
                }
                settingData.spawnPoint.z = pos_z;
                float heightValue;
                if (float.TryParse(guiFieldTexts.height, out heightValue) == false)
                {
                    ConvertLog(false, "身長");
                }
                settingData.height = heightValue;
                float rundom;
                if (float.TryParse(guiFieldTexts.spawnThreshold, out rundom) == false)
                {
                    ConvertLog(false, "ランダム設定");
                }
                settingData.spawnThreshold = rundom;
                float gridsize;
                if (float.TryParse(guiFieldTexts.spawnGridSize, out gridsize) == false)
                {
                    ConvertLog(false, "生成位置間隔");
                }
                settingData.spawnGridSize = gridsize;

                // Saved under the current webType's folder; the text fields keep whatever was
                // typed.
                JsonWrite();//jsonに書き込み
            }

            // jsonファイルからロード
            if (GUI.Button(new Rect(175, posY_2, 130, 30), "Json読み込み"))
            {
                if (dummyTest && dummyTest.isConnection)
                {
                    Debug.Log("一度接続を切断してください");
                    GUI.EndGroup();
                    GUI.EndGroup();
                    return;
                }
                // A missing file is recreated from the current values, and LoginSetting then runs
                // either way.
                if (JsonLoad() == false)
                {
                    JsonWrite();
                }

                if (accountLogin != null)
                    accountLogin.LoginSetting();
            }

            // GUI全体の範囲を終了する
            GUI.EndGroup();

            // GUI全体の範囲を終了する
            GUI.EndGroup();
        }

        /// <summary>
        /// Logs only when check is false.
        /// </summary>
        private void ConvertLog(bool check, string log)
        {
            if (check == false)
                Debug.Log(log + "の型変換に失敗し、0に変換されました。\n 確認し正しい値に訂正し再度書き出してください。");
        }
    }
}
