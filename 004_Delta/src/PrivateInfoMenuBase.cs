/*
 * A base for private-info bar menus. Initialize fills localizeTexts with label names chosen by
 * infoType and routes collider clicks to ButtonAction, which does nothing here so that subclasses
 * can override it. Open plays the entry animation, and both Close and InvokeCloseAction destroy
 * the whole GameObject.
 */
using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;

public class PrivateInfoMenuBase : MenuBase
{
    [SerializeField, Tooltip("Animator")]
    private Animator anim;

    [SerializeField, Tooltip("Collider")]
    private UiColliderCallbacker colliderCallbacker;

    public PrivateInfomationManager.InfoType infoType;

    /// <summary>
    /// The inspector names these slots by the TEXT_UI_INFONODEBASE labels, but the label set
    /// actually applied depends on infoType.
    /// </summary>
    [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_INFONODEBASE))]
    private Text[] localizeTexts;

    public override void Initialize(string option = null)
    {
        if (infoType == PrivateInfomationManager.InfoType.PrivateSpeakArea)
        {
            // For PrivateSpeakArea, the same Text slots are filled from the
            // TEXT_UI_PRIVATEVOICECHATBAR names in enum order. For any type other than the two
            // handled here, no texts are set.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PRIVATEVOICECHATBAR)));
        }
        else if (infoType == PrivateInfomationManager.InfoType.InNotSpeakerArea)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_INFONODEBASE)));
        }
        else if (infoType == PrivateInfomationManager.InfoType.PrivateSpeakArea)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PRIVATESPEAKAREABAR)));
        }

        // The callbacker is optional; without one, ButtonAction is never wired to a click.
        if (colliderCallbacker != null)
        {
            colliderCallbacker.Callback = ButtonAction;
        }

    }

    public override void Open()
    {
        // Only the "In" state is played; Close destroys the object at once, with no exit
        // animation.
        anim.Play("In");
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public virtual void ButtonAction()
    {
    }

    public void InvokeCloseAction()
    {
        Destroy(gameObject);
    }
}
