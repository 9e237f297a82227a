/*
 * Base bridge between a gimmick's UI data and a scene UI prefab. CreateWorldGimmickUI maps the
 * gimmick's UI type to a Resources prefab path, instantiates the prefab under the given parent and
 * takes its bridge component. It then calls Init, which stores the gimmick UI and runs the virtual
 * Setup that subclasses override. Only OperationOBS has a prefab path, so every other type yields
 * null.
 */
using System;
using UnityEngine;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component;

/// <summary>
/// SceneのUIを操作する
/// </summary>
public class IW_BridgeGimmickUI : MonoBehaviour {

    //Baseクラスの保持
    protected IW_BaseGimmickUI baseGimmickUI_ = null;
    //Baseクラスの設定
    public IW_BaseGimmickUI GimmickBaseUI { get { return baseGimmickUI_; } set { baseGimmickUI_ = value; } }
    //UIタイプの取得(GimmickUIEnum)
    public GimmickUI TypeUI { get { return ((null == baseGimmickUI_) ? (GimmickUI.Max) : (baseGimmickUI_.uiGimmickType_)); } }

    //あるUIのプレハブを取得し、渡されたオブジェクトの直下に生成する
    public static GameObject CreateWorldGimmickUI(GameObject parent,IW_BaseGimmickUI gmkUI) {
        GameObject retur = null;
        if(null != gmkUI) {
            // A null result here means the parent was null, the type has no prefab, or loading
            // failed; the method then returns null.
            IW_BridgeGimmickUI ui = CreateGimmickUI(parent,gmkUI.uiGimmickType_);
            if(null != ui) {
                // Init is private but reachable here because this static method belongs to the
                // same class.
                ui.Init(gmkUI);
                retur = ui.gameObject;
            }
        }
        return retur;
    }

    //指定したUIを指定したオブジェクトの直下に表示する
    private static IW_BridgeGimmickUI CreateGimmickUI(GameObject obj,GimmickUI type) {
        if(null == obj) { return null; }
        //生成するPrefabのリソースパスを取得
        string path = GetCreatePathUI(type);
        //生成パスが無い場合は登録されていないUI

        if(1 > path.Length) { return null; }

        //リソースフォルダから取得
        GameObject gmk = Resources.Load(path) as GameObject;

        //生成の成功判定用
        IW_BridgeGimmickUI retur = null;
        GameObject withoutGrav = null;

        //オブジェクトがリソースから正しく取得できたか失敗したか判定
        if(null != gmk) {
            //渡されたオブジェクトの直下にオブジェクトを生成
            withoutGrav = UnityEngine.Object.Instantiate(gmk,obj.transform);
            // Only OperationOBS reaches this point, because every other type has an empty path and
            // returns earlier.
            if(GimmickUI.OperationOBS == type) {
                retur = withoutGrav.GetComponent<IW_BridgeGimmickUI>();
            }
        }
        return retur;
    }

    //指定したあるGimmickUIのリソースパスを取得する
    //※追加登録があった場合は追記する
    private static string GetCreatePathUI(GimmickUI type) {
        switch(type) {
            case (GimmickUI.OperationOBS):{
                return "Prefab/Gimmick/UI_OperationOBS";
            }
        }
        // The empty string marks an unregistered type, and CreateGimmickUI stops on it.
        return "";
    }

    //初期化実行
    private void Init(IW_BaseGimmickUI gmkUI) {
        // The base UI must be stored before Setup, because overrides such as the live-floor bridge
        // read it there.
        baseGimmickUI_ = gmkUI;
        //初期化実行
        Setup();
    }

    //初期化関数
    protected virtual void Setup() {
    }
}
