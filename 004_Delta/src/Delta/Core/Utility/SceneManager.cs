/*
 * Persistent singleton that moves between the four SceneName scenes by loading the scene whose
 * name equals the enum member's name. ChangeScene disconnects the realtime server when connected,
 * records the new scene, unloads sub scenes, then loads. The sceneLoaded handler calls
 * CurrentSceneInitialize after single-mode loads of scenes named with "Normerel_". NextScene steps
 * StartScene → Title → Main based on currentScene, and other methods report the current scene or
 * which loaded scene holds a given object.
 */
using Delta.Device;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.SubScene;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Delta.Core.Utility
{
    public class SceneManager : SingletonMonoBehaviour<SceneManager>
    {
        public enum SceneName
        {
            Normerel_StartScene,
            Normerel_Title,
            Normerel_Main,
            Normerel_WorldCheck,
        }

        private SceneName currentScene;

        /// <summary>
        /// The setter changes only the recorded value; it loads nothing.
        /// </summary>
        public SceneName CurrentScene
        {
            get
            {
                return currentScene;
            }
            set
            {
                currentScene = value;
            }
        }

        /// <summary>
        /// スタートシーンに移動する
        /// </summary>
        public void ChangeStartScene()
        {
            ChangeScene(SceneName.Normerel_StartScene);
        }

        /// <summary>
        /// 指定したシーンに移動する
        /// </summary>
        /// <param name="scene"></param>
        public void ChangeScene(SceneName scene)
        {
            ActionLogger.MessageFormat("ChangeScene() : {0}", scene);
            // Disconnects before loading, and only when both network singletons report a live
            // connection.
            if (FrontierNetworkManager.Instance != null && IWClient.Instance.isConnect)
            {
                FrontierNetworkManager.Instance.Server_Disconnect();
            }

            // currentScene is set before LoadScene, so it already names the new scene when
            // OnSceneLoaded runs.
            currentScene = scene;

            // サブシーンを終了させる
            SubSceneManager.Instance.UnloadAll();

            // Uses scene.ToString(), so each enum member must exactly match a scene name in the
            // build.
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene.ToString());

            // With URLtype ODev04, the status window is shown on the start scene and hidden on the
            // main scene; other scenes and URL types leave it as it is.
            if ((currentScene == SceneName.Normerel_StartScene) && (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev04))
            {
                ProjectStatusWindow.SetStatusWindowActive(true);
                return;
            }
            if ((currentScene == SceneName.Normerel_Main) && (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev04))
            {
                ProjectStatusWindow.SetStatusWindowActive(false);
            }
        }

        /// <summary>
        /// 次のシーンに飛ばす
        /// </summary>
        public void NextScene()
        {
            // Main and WorldCheck have no next scene, so NextScene does nothing there.
            switch (currentScene)
            {
                case SceneName.Normerel_StartScene:
                    ChangeScene(SceneName.Normerel_Title);
                    return;
                case SceneName.Normerel_Title:
                    ChangeScene(SceneName.Normerel_Main);
                    return;
            }
        }

        // Start is called before the first frame update
        private void Start()
        {
            // The object survives scene loads, and the sceneLoaded handler is registered here
            // once; this class never removes it.
            DontDestroyOnLoad(this);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += this.OnSceneLoaded;
        }

        /// <summary>
        /// シーンロード後に呼ばれる処理
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="mode"></param>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Only scenes whose names contain "Normerel_" and that load in Single mode run
            // initialization; additive loads are skipped.
            if (!scene.name.Contains("Normerel_")) { return; }
            if (mode == LoadSceneMode.Single)
            {
                CurrentSceneInitialize();
            }
        }

        /// <summary>
        /// 各シーンの初期シーンが終わり次第呼ばれる処理
        /// </summary>
        public void CurrentSceneInitialize()
        {
            MoveManager.Instance.MoveSimulateObjInstance();
        }

        //ワールド検査用シーンかどうか
        public bool IsWorldCheckScene()
        {
            return currentScene == SceneName.Normerel_WorldCheck;
        }

        //引数のオブジェクトがあるシーンの名前を返す
        public string GetSceneContainObject(GameObject i_object)
        {
            // Compares the root of the object's hierarchy with the root objects of every loaded
            // scene. Returns an empty string for a null object or when no loaded scene holds that
            // root.
            var targetRoot = i_object?.transform?.root?.gameObject;

            if (targetRoot != null)
            {
                for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
                {
                    Scene loaction_scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
                    foreach (var rootGameObject in loaction_scene.GetRootGameObjects())
                    {
                        if (rootGameObject == targetRoot)
                        {
                            return loaction_scene.name;
                        }
                    }
                }
            }
            return "";
        }

        //開発時：処理を遅らせて読み込みの動きを見る用
        public void DevelopSlowdown(int milliSecond)
        {
            // Not Complement.
        }

        //開発時：無駄な計算をしてもらうことで負荷をかける
        public void DevelopSlowdown_WastedMath(int tryNum)
        {
            // Not Complement.
        }

        //開発時：ズドーンまでの読み込み時間秒
        public int GetDevelopSlowdownSecond()
        {
            return 0;
        }

        //開発時：無駄な計算回数
        public int GetDevelopSlowdownMathTryNum()
        {
            return 0;
        }

    }
}
