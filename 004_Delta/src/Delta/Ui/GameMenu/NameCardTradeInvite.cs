/*
 * Fills an incoming name-card trade invite with the sender's coloured name and a localized header,
 * and makes its button run the trade's action. Closing the invite sets closeFlag on the same
 * NameCardTradeLogInfo object that the node data carries.
 */
using Delta.Core.Language;
using Delta.Network.UrlPool;
using System;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class NameCardTradeInvite : ReceiveInviteRequestBase
	{
		[Header("表示テキスト")]
		[SerializeField]
		private Text nametext;
		public override void Open(NodeData _data)
		{
			base.Open(_data);
			string formatV1 = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatinvite_1_1");
			string nameCard = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatinvite_2_1");
			if (nametext != null)
			{
				// In the format string, {0} is the configured other-name colour and {1} is the
				// trade's to_name.
				nametext.text = string.Format(formatV1, Delta.Core.Utility.AppConfig.OtherNameTextColor, myNodeData.NameCardTradeLogInfo.to_name);
			}
			if (headertext != null)
			{
				headertext.text = nameCard;
			}
			if (button != null)
			{
				if (!button.gameObject.activeInHierarchy)
				{
					button.gameObject.SetActive(value: true);
				}
				button.AddAction(delegate
				{
					// action is read when the button is clicked, not when Open runs, so a later
					// reassignment of action is the one that runs.
					myNodeData.NameCardTradeLogInfo.action();
				});
			}
		}
		public override void Close()
		{
			base.Close();
			if (myNodeData != null && myNodeData.NameCardTradeLogInfo != null)
			{
				myNodeData.NameCardTradeLogInfo.closeFlag = true;
			}
		}
	}
    [Serializable]
    public class NameCardTradeLogInfo
    {
        public bool closeFlag;

        public Action action;

        public float waittime;

        public string to_uuid = "";

        public string to_name = "";

        public string msg = "";
    }
}
