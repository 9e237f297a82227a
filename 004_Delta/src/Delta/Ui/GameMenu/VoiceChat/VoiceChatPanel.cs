/*
 * Declares small serializable groups of UI references for the voice chat panel: a minus/plus
 * button pair, a normal/face button pair, and a gimmick edit mark whose frame and icon are shown
 * or hidden together.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Core.Setting.ClientSetting;
using mev;
using UniRx;
using UnityEngine.EventSystems;
using ImageDistribution;
using DeltaMessagingSystem;
using System;

using Mutsunokami;
using iw;

using Delta.Core;
using Delta.Avatar;
using Delta.Network.RealTime;
using cyvevik;
using Delta.Ui.CameraSetting;
using Delta.Videoary;
using Delta.Ui.Common;
using Delta.TVR;
using static Delta.Avatar.UserInfoManager;
using Delta.Project;


namespace Delta.Ui.GameMenu.VoiceChat
{
    [System.Serializable]
    public class VisibleButton
    {
        public UiColliderButton minus;
        public UiColliderButton plus;
    }

    [System.Serializable]
    public class UserListButton
    {
        public UiColliderButton normal;
        public UiColliderButton face;
    }

    [System.Serializable]
    public class GimmickEditMark
    {
        public GameObject frame;
        public GameObject icon;

        /// <summary>
        /// Hides both parts; this is the same as SetDispGimmickEditMark(false).
        /// </summary>
        public void Initialize()
        {
            frame.SetActive(false);
            icon.SetActive(false);
        }

        public void SetDispGimmickEditMark(bool disp)
        {
            frame.SetActive(disp);
            icon.SetActive(disp);
        }
    }
}
