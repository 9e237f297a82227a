/*
 * Holds the serialized settings of a dialogue-calling action: its kind, an override prefab name, a
 * caption and body, two button labels with their sound choices and scheduled executions, and the
 * flag store and flag name that receive the result. Every value has only a getter, so all of them
 * are set through the Unity inspector or serialization. The class acts on none of them itself. It
 * only reports CallDialogue as its action type and resets through the base class.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_CallDialogue : IW_GimmickActionCluster
  {
    /// <summary>
    /// None is the serialized default, so a newly added component has no dialogue kind until one is
    /// chosen.
    /// </summary>
    public enum DialogueType
    {
      None,
      OK,
      TwoButton
    };

    //! ダイアログの種類
    [SerializeField] IW_GimmickAction_CallDialogue.DialogueType dialogueType_ = DialogueType.None;
    public IW_GimmickAction_CallDialogue.DialogueType dialogueType
    {
      get { return this.dialogueType_; }
    }

    //! オーバーライドプレハブ
    [SerializeField] string overridePrefab_ = "";
    public string OverridePrefab
    {
      get { return this.overridePrefab_; }
    }

    //! キャプション
    [SerializeField] string caption_ = "";
    public string Caption
    {
      get { return this.caption_; }
    }
    //! 本文
    [SerializeField] string body_ = "";
    public string Body
    {
      get { return this.body_; }
    }
    //! ボタン1ラベル
    [SerializeField] string button1Label_ = "";
    public string Button1Label
    {
      get { return this.button1Label_; }
    }
    //! ボタン2ラベル
    [SerializeField] string button2Label_ = "";
    public string Button2Label
    {
      get { return this.button2Label_; }
    }

    /// <summary>
    /// Sound choice for each button; both buttons default to None.
    /// </summary>
    public enum ButtonSE
    {
      None,
      OK,
      Cancel
    };

    //! ボタン1SE
    [SerializeField] ButtonSE button1SE_ = ButtonSE.None;
    public ButtonSE Button1SE
    {
      get { return this.button1SE_; }
    }
    //! ボタン2SE
    [SerializeField] ButtonSE button2SE_ = ButtonSE.None;
    public ButtonSE Button2SE
    {
      get { return this.button2SE_; }
    }

    //! 自動生成キャプション
    [SerializeField] string autoMakeCaptions_ = "";
    public string AutoMakeCaptions
    {
      get { return this.autoMakeCaptions_; }
    }
    //! ボタン1実行予定
    [SerializeField] string button1Execute_ = "";
    public string Button1Execute
    {
      get { return this.button1Execute_; }
    }
    //! ボタン2実行予定
    [SerializeField] string button2Execute_ = "";
    public string Button2Execute
    {
      get { return this.button2Execute_; }
    }

    //! 判定結果を保存する箇所
    [SerializeField] IW_ValueCheckFlagStore resultFlag_ = null;
    public IW_ValueCheckFlagStore ResultFlag
    {
      get { return this.resultFlag_; }
    }
    //! 判定結果保存フラグ名
    [SerializeField] string resultFlagName_ = "";
    public string ResultFlagName
    {
      get { return this.resultFlagName_; }
    }


    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.CallDialogue;
    }
    /// <summary>
    /// Runs only the base reset; none of the settings above are cleared or restored.
    /// </summary>
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
