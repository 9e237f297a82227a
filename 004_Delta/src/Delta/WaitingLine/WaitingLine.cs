/*
 * Serializable data for waiting lines: queue entries pairing a reference ID with a player UUID, a
 * wrapper list used when syncing the line, wait spots each with a transform, a sync object and an
 * assigned reference ID, and a line record holding its ID, its IW_WaitingLineSpindle manager and
 * its spots.
 */
namespace Delta.WaitingLine {
    using UnityEngine;
    using System.Collections.Generic;
    using iw;
    using Delta.Network.RealTime;
    using IwSdk.Component.Area;


    [System.Serializable]
    /// <summary>
    /// 同期待ちリスト
    /// </summary>
    public class SyncWaitLineElement {
        /// <summary>
        /// The default reference ID is int.MaxValue, which is 2147483647 widened to ulong, not
        /// ulong.MaxValue.
        /// </summary>
        [Header("整理番号")]
        public ulong _referenceID = int.MaxValue; //整理番号
        [Header("待機プレイヤーのUUID")]
        public string _playerUUID = ""; //待機プレイヤーのUUID
	}


    [System.Serializable]
    /// <summary>
    /// 同期待ちリスト
    /// </summary>
    public class SyncWaitLineList {
        [Header("列同期の際に使用するリスト")]
        public List<SyncWaitLineElement> _syncWaitList = new List<SyncWaitLineElement>();
    }

    [System.Serializable]
    /// <summary>
    /// 待機位置情報
    /// </summary>
    public class PlayerWaitPosElement {
        [Header("プレイヤー待機可能位置")]
        public Transform _playerWaitPos = null;

        [Header("プレイヤーの同期用検知オブジェクト")]
        public MunObjSync _playerSyncObj = null;

        /// <summary>
        /// Uses the same int.MaxValue default as the queue entry above.
        /// </summary>
        [Header("整理番号")]
        public ulong _referenceID = int.MaxValue; //整理番号
	}

    /// <summary>
    /// 待機列情報
    /// </summary>
    [System.Serializable]
    public class WaitingLineElement {
        [Header("待機列オブジェクトID")]
        public uint _waitingLineID = 0;

        [Header("待機列管理オブジェクト")]
        public IW_WaitingLineSpindle _waitLineManageObj = null;

        [Header("待機位置リスト")]
        public List<PlayerWaitPosElement> _waitPlayerList = new List<PlayerWaitPosElement>();
    }

}
