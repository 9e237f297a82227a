/*
 * Holds the scene setup for a waiting line. IW_AvatarDetectionArea keeps a flag that turns on when
 * a collider on the "Delta_Player" layer enters its trigger and off when one exits.
 * IW_WaitingLineSpindle only holds inspector references: detection areas, exit and corridor
 * colliders, the auto-move target, the area voice chat object, an ID, the end areas and the wait
 * positions. Unity sends these trigger messages only when a collider is a trigger and a Rigidbody
 * is involved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Area {
    //プレイヤー検知用エリアクラス
    public class IW_AvatarDetectionArea : MonoBehaviour {
        //プレイヤーが今このエリアに入っているかどうか判定するプロパティ
        private bool _detectionFlag = false;
        /// <summary>
        /// Read-only view of the flag, so only the trigger callbacks change it.
        /// </summary>
        public bool _getdetectionFlag { get { return _detectionFlag; } }

        //侵入検知処理
        public void OnTriggerEnter(Collider other) {
            // NameToLayer returns -1 when no layer has that name, so this check then never
            // matches.
            if(other.gameObject.layer == LayerMask.NameToLayer("Delta_Player")) {
                _detectionFlag = true;
            }
        }

        //退出検知処理
        public void OnTriggerExit(Collider other) {
            if(other.gameObject.layer == LayerMask.NameToLayer("Delta_Player")) {
                // Exit clears the flag regardless of how many matching colliders entered.
                _detectionFlag = false;
            }
        }
    }

    //シデスタ用スクリプト
    public class IW_WaitingLineSpindle : MonoBehaviour {
        //入口になるプレイヤー検知用エリアコンポーネント
        [Header("入口になるプレイヤー検知用エリア範囲")]
        public IW_AvatarDetectionArea _entranceArea;

        //待機列中用プレイヤー検知用エリアコンポーネント
        [Header("待機列中用プレイヤー検知用エリア範囲")]
        public IW_AvatarDetectionArea _waitingLineArea;

        //シデスタの用と化から出るコライダー
        [Header("出口のコライダーオブジェクト")]
        public GameObject _exitColliderObj;

        //シデスタからサークルエリアへ自動移動する際の目標地点
        [Header("自動移動の際のプレイヤーの目標地点")]
        public Transform _autoMoveTGPos;

        //サークルスペースでのエリアボイスチャット範囲のオブジェクト。
        [Header("サークルスペースのエリアチャット範囲オブジェクト(エリアボイスチャット範囲です。)")]
        public GameObject _areaVoiceChatObj;

        //サークル用通路のコライダーオブジェクト
        [Header("通路用コライダーオブジェクト(待機中のプレイヤーは外に出れる為オンオフの必要がある)")]
        public GameObject _waitingLineCollider;

        //この待機列オブジェクトのユニークなID。これはWorldUpload時に自動割当てされるユニークなIDが好ましい。
        [Header("この待機列オブジェクト用待機列ID(WorldUpload時に自動割当てされるユニークなIDが好ましい)")]
        public uint _uniqueWaitingLineID = 1953674433U;

        //エリアボイスチャットが終了するエリアリスト,コルライダーを起動させ、プレイヤーが触れれば即終了するように設定する.
        [Header("エリアボイスチャット終了検知範囲リスト(ここのオブジェクトに触れれば即終了)")]
        public List<IW_AvatarDetectionArea> _areaVoiceChatEndErea = new List<IW_AvatarDetectionArea>();

        //これによりWorldの状態に応じてサークルの最大の列の幅を調整することが出来る
        [Header("待機列でのプレイヤーの待機位置リスト(これにより最大待機人数も設定できる)")]
        public List<Transform> _playerWaitPosList = new List<Transform>();
    }
}
