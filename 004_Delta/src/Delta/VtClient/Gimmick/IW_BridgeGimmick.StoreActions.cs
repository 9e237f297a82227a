/*
 * Turns gimmick action components into effects on their receiver objects: schedule time offsets,
 * PDF and web page displays, value and flag stores, fades, textures, renderer visibility, web
 * video, full-screen views, payments, action logs, save data and rankings. Each handler takes the
 * firing gimmick and an action, casts the action to its concrete type, and usually walks the
 * action's receivers. For each receiver it either sends the change out through a Send* call when
 * NeedCast(gimmick) is true, passing whether CastType is Only, or applies it directly through the
 * matching Set* call. A few handlers skip the receivers and instead call singleton managers, the
 * popup system or the web request manager.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Avatar;
using UnityEngine;
using Delta.VtClient.Gimmick.AddOn.WebPage.WebVideoPlayer;
using Delta.VtClient.Gimmick.AddOn.WebPage.WebPageDisplay;
using Delta.VtClient.Gimmick.AddOn.WebPage.PDFFullScreenView;
using Delta.Ui.Common;
using Delta.VtClient.Gimmick.AddOn.WebPage;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;

using IwSdk.Component.Gimmick.World;
using IwSdk.Component.SaveData;

using Delta.ShopifyEC;
using Delta.Network.WebRequest;
using Delta.Network.Container;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick:MonoBehaviour
    {
        /// <summary>
        /// 時間を送る
        /// </summary>
        private void ScheduleOffsetAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The cast throws InvalidCastException if the caller passes an action of another type,
            // so each handler must only be called with its own action class.
            IW_GimmickAction_ScheduleOffset scheduleOffsetGimmick = (IW_GimmickAction_ScheduleOffset)action;
            foreach (var receiver in scheduleOffsetGimmick.GetReceiver())
            {
                // Null receivers and receivers without an IW_GimmickTrigger_OnSchedule component
                // are skipped and the loop moves on.
                if (receiver != null && receiver.TryGetComponent(out IW_GimmickTrigger_OnSchedule trigger))
                {
                    // An empty Target matches any schedule trigger. A non-empty Target matches
                    // only the trigger whose title is equal to it; other triggers fall through to
                    // the next receiver.
                    if (scheduleOffsetGimmick.Target != ""
                        && scheduleOffsetGimmick.Target != trigger.GetTitle()) { continue; }

                    // The target time is derived from the action's Offset and the matched
                    // trigger's maximum time, so the same offset can give different times on
                    // triggers of different length.
                    float aimTime = CalcAimTime(
                     scheduleOffsetGimmick.Offset,
                     trigger.GetMaxTime());

                    // In the cast case only SendScheduleOffset runs here and SetNowTime is not
                    // called; the flag is true when CastType is Only.
                    if (NeedCast(gimmick))
                    {
                        SendScheduleOffset(receiver, aimTime, gimmick.CastType == IW_CastType.Only);
                        // Returning here means at most one matching receiver is handled per call;
                        // any later receivers in the list are left unchanged.
                        return;
                    }

                    //シンクロにかかわらず処理は行う
                    SetNowTime(receiver, aimTime);
                    // Same early return as the cast branch: the first receiver that passes the
                    // filter is the only one set.
                    return;
                }
            }
        }

        /// <summary>
        /// PDFDisplayを変更する
        /// </summary>
        private void PDFDisplayAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // IsUseViewer chooses the path. The viewer path drives one shared viewer through an
            // IW_PDFBank found under the static world object. The other path drives each
            // receiver's own IW_PDFDisplay on its own.
            IW_GimmickAction_PDFDisplay addPage = (IW_GimmickAction_PDFDisplay)action;
            
            //旧式か新式かを判断する
            if (addPage.IsUseViewer())
            {
                //旧式
                IW_PDFBank PDFBank = null;
                // If there is no static world object, or no IW_PDFBank under it, the viewer path
                // does nothing and logs nothing.
                GameObject staticInWorld = GetStaticInWorld();
                if (staticInWorld != null)
                {
                    // GetComponentInChildren searches the object itself and then its children,
                    // returning the first bank it finds.
                    PDFBank = staticInWorld.GetComponentInChildren<IW_PDFBank>();
                    if (PDFBank != null)
                    {
                        // Stays false unless the PDF branch finds a display or PDFOperation
                        // reports true; only then is anything sent or applied.
                        bool executOperation = false;

                        //見本データを取る
                        bool isDisplay = PDFBank.IsDisplayed();
                        // These values come from the shared bank, so every operation other than
                        // PDF starts from the viewer's current state, not from a receiver's state.
                        int currentPage = PDFBank.CurrentPage();
                        int currentPDF = PDFBank.CurrentPDF();
                        int maxPage = PDFBank.MaxPage();

                        //別の変数を用意して、処理を行う
                        bool newIsDisplay = false;
                        // The defaults are only used if they are overwritten, either by the PDF
                        // branch or through the ref arguments of PDFOperation.
                        int newCurrentPage = 0;
                        int newCurrentPDF = 0;

                        //まず自分の配置番号を確認する
                        int myArrangeValue = -1;        //初期値
                        IW_PDFDisplay myPDFDisplay = null;
                        // A negative ListId skips the lookup entirely.
                        if (addPage.ListId >= 0)
                        {
                            foreach (var receiver in addPage.GetReceiver())
                            {
                                // Only the first receiver that has an IW_PDFDisplay is used;
                                // GetBankIndex maps the action's ListId to that display's index in
                                // the bank.
                                if (receiver != null && receiver.TryGetComponent(out IW_PDFDisplay pdfDisplay))
                                {
                                    //得る
                                    myArrangeValue = pdfDisplay.GetBankIndex(addPage.ListId);
                                    // Kept so the PDF operation below can copy this display's page
                                    // and PDF into the viewer.
                                    myPDFDisplay = pdfDisplay;
                                    break;
                                }
                            }
                        }

                        // The PDF operation ignores the bank's snapshot. It shows the viewer on
                        // the same PDF and page as the first receiver display, and sends nothing
                        // if no such display was found.
                        if (addPage.Operation == IW_PDFDisplayBase.Operation.PDF)
                        {
                            //常に一番目の自分であるモノに合わせる
                            if (myPDFDisplay != null)
                            {
                                newIsDisplay = true;
                                newCurrentPage = myPDFDisplay.CurrentPage();
                                newCurrentPDF = myPDFDisplay.CurrentPDF();
                                maxPage = myPDFDisplay.MaxPage();
                                executOperation = true;
                            }
                        }
                        else
                        {
                            //実行
                            executOperation = PDFOperation(addPage.Operation,
                            isDisplay,
                            currentPage,
                            currentPDF,
                            maxPage,
                            myArrangeValue,
                            addPage.Page,

                            ref newIsDisplay,
                            ref newCurrentPage,
                            ref newCurrentPDF);
                        }
                        
                        if (executOperation)
                        {
                            if (NeedCast(gimmick))
                            {
                                // The target is the bank's ViewerReceiver, not the action's
                                // receivers, tagged as OldViewer.
                                SendPDFDisplay(PDFBank.ViewerReceiver, newIsDisplay, newCurrentPDF, newCurrentPage, ViewerType.OldViewer, gimmick.CastType == IW_CastType.Only);
                            }
                            else
                            {
                                // Local path for the shared viewer; the final argument is always
                                // true here.
                                SetPDFDisplay(PDFBank.ViewerReceiver, newIsDisplay, newCurrentPDF, newCurrentPage, ViewerType.OldViewer, true);
                            }
                        }
                    }
                }
            }
            else
            {
                //新式
                foreach (var receiver in addPage.GetReceiver())
                {
                    // Each receiver with an IW_PDFDisplay is processed independently, with no
                    // break, so one action can change several displays in one call.
                    if (receiver != null && receiver.TryGetComponent(out IW_PDFDisplay display))
                    {
                        //見本データを取る
                        bool isDisplay = display.IsDisplayed();
                        int currentPage = display.CurrentPage();
                        int currentPDF = display.CurrentPDF();
                        // The snapshot is this receiver's own state, so two displays on different
                        // pages can end on different results for the same operation.
                        int maxPage = display.MaxPage();

                        //別の変数を用意して、処理を行う
                        bool newIsDisplay = false;
                        int newCurrentPage = 0;
                        int newCurrentPDF = 0;

                        //実行
                        if (PDFOperation(addPage.Operation,
                            isDisplay,
                            currentPage,
                            currentPDF,
                            maxPage,
                            addPage.ListId,
                            addPage.Page,

                            ref newIsDisplay,
                            ref newCurrentPage,
                            ref newCurrentPDF))
                        {
                            if (NeedCast(gimmick))
                            {
                                // ViewerType.None marks these as standalone displays rather than
                                // the shared viewer.
                                SendPDFDisplay(receiver, newIsDisplay, newCurrentPDF, newCurrentPage, ViewerType.None, gimmick.CastType == IW_CastType.Only);
                            }
                            else
                            {
                                SetPDFDisplay(receiver, newIsDisplay, newCurrentPDF, newCurrentPage, ViewerType.None, true);
                            }
                        }
                    }
                }
            }
            

        }

        /// <summary>
        /// ValueStoretを動かす
        /// </summary>
        private void ValueStoretAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Only the cast branch exists: when NeedCast is false the loop does nothing for a
            // receiver. The action's own TemporaryArray is sent whole to each receiver.
            IW_GimmickAction_ValueStore valueStore = (IW_GimmickAction_ValueStore)action;

            foreach (var receiver in valueStore.GetReceiver())
            {
                //セーブしない予定です

                if (NeedCast(gimmick))
                {
                    SendValue(receiver,
                        valueStore.TemporaryArray,
                        gimmick.CastType == IW_CastType.Only);
                }
            }
        }

        /// <summary>
        /// フェードを操作する
        /// </summary>
        private void FadeColorAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // A fade is described by absolute start and end times rather than a duration. For
            // example, with a current time of 100.0 and Time 2, both paths get 100.0 and 102.0.
            IW_GimmickAction_FadeColor fadeColor = (IW_GimmickAction_FadeColor)action;
            foreach (var receiver in fadeColor.GetReceiver())
            {
                // The current time is read inside the loop, once for each receiver.
                double nowTime = IWTime.CurrentTime;

                //キャスト判定
                if (NeedCast(gimmick))
                {
                    SendFadeColor(
                        receiver,
                        fadeColor.Type,
                        fadeColor.FromColor,
                        fadeColor.ToColor,
                        nowTime,
                        nowTime + fadeColor.Time,
                        gimmick.CastType == IW_CastType.Only);
                }
                else
                {
                    //シンクロにかかわらず処理は行う
                    SetFadeColor(
                     receiver,
                     fadeColor.Type,
                     fadeColor.FromColor,
                     fadeColor.ToColor,
                     nowTime,
                     nowTime + fadeColor.Time);
                }
            }
        }

        /// <summary>
        /// テクスチャを変更する
        /// </summary>
        private void SetTextureAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The texture bank must sit on the static world object itself (GetComponent, not a
            // child search). If it is missing, the handler returns before any receiver is touched,
            // even in the cast branch, which only sends an index.
            IW_GimmickAction_SetTexture textureBank = (IW_GimmickAction_SetTexture)action;
            GameObject staticInWorld = GetStaticInWorld();
            if(staticInWorld == null) { return; }
            IW_TextureBank bank = staticInWorld.GetComponent<IW_TextureBank>();
            if(bank == null) { return; }

            foreach (var receiver in textureBank.GetReceiver())
            {
                //キャスト判定
                if (NeedCast(gimmick))
                {
                    // Remote clients receive only the bank index and must resolve the texture
                    // themselves.
                    SendTextureIndex(
                        receiver,
                        textureBank.BankIndex,
                        gimmick.CastType == IW_CastType.Only);
                }
                else
                {
                    //シンクロにかかわらず処理は行う
                    SetTexture(
                        receiver,
                        bank.GetTexture(textureBank.BankIndex));
                }
            }
        }

        /// <summary>
        /// フラグストアアニメを操作する
        /// </summary>
        private void FlagStoretAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Edits one slot (TargetAssign) of a receiver's flag store, typed as int, float or
            // string. It compares the stored value with the action first and skips when the
            // operation would leave it as is. Otherwise it copies the stored values into the
            // temporary array, edits that one slot and sends or applies the whole array. Despite
            // its name, bWillSend being true means nothing is sent.
            IW_GimmickAction_FlagStore addValue = (IW_GimmickAction_FlagStore)action;
            foreach (var receiver in addValue.GetReceiver())
            {
                // Null receivers are skipped, and so are receivers without an
                // IW_ValueCheckFlagStore.
                if (receiver == null) { continue; }

                if (receiver.TryGetComponent(out IW_ValueCheckFlagStore valueCheckLoadValueStore))
                {
                    //switchだったら別の操作をはさみ、処理終了
                    if (addValue.Operate == IW_GimmickAction_FlagStore.OperateType.Switch)
                    {
                        // Switch is handled entirely by the flag store itself; none of the
                        // compare, edit or send steps below run for it.
                        valueCheckLoadValueStore.ExecuteSwitch();
                    }
                    else
                    {
                        //今の値を調べる
                        bool bGetResult = false;
                        // bGetResult gates the edit step and bWillSend cancels it; both start
                        // false.
                        bool bWillSend = false;

                        int checkI = 0;
                        float checkF = 0f;
                        string checkS = "";

                        switch (addValue.TargetType)
                        {
                            case IW_ValueCheckBase.CheckTarget.Int:
                                {
                                    // GetInt reports whether slot TargetAssign could be read; if
                                    // it returns false nothing further happens for this receiver.
                                    bGetResult = valueCheckLoadValueStore.GetInt(out checkI
                                  ,
                                  addValue.TargetAssign);

                                    switch (addValue.Operate)
                                    {
                                        case IW_GimmickAction_FlagStore.OperateType.Same:
                                            {
                                                // Same is skipped when the stored int already equals
                                                // IntValue.
                                                if (checkI == addValue.IntValue)
                                                {
                                                    bWillSend = true;
                                                }
                                            }
                                            break;

                                        case IW_GimmickAction_FlagStore.OperateType.ProcessingRate:
                                        case IW_GimmickAction_FlagStore.OperateType.DifferenceFrom:
                                            {
                                                // Adding or subtracting 0 changes nothing, so those
                                                // operations are skipped only when IntValue is 0,
                                                // whatever is stored.
                                                if (addValue.IntValue == 0)
                                                {
                                                    bWillSend = true;
                                                }
                                            }
                                            break;

                                        case IW_GimmickAction_FlagStore.OperateType.BitON:
                                            {
                                                // True when every bit of IntValue is already set.
                                                // For example, stored 0b0101 with 0b0100 gives
                                                // 0b0101, so nothing is sent; with 0b0010 it gives
                                                // 0b0111, so the edit goes ahead.
                                                if ((checkI | addValue.IntValue) == checkI)
                                                {
                                                    bWillSend = true;
                                                }
                                            }
                                            break;

                                        case IW_GimmickAction_FlagStore.OperateType.BitOFF:
                                            {
                                                // True when every bit of IntValue is already clear.
                                                // For example, stored 0b0101 with 0b0010 gives
                                                // 0b0101, so nothing is sent; with 0b0100 it gives
                                                // 0b0001, so the edit goes ahead.
                                                if ((checkI & ~addValue.IntValue) == checkI)
                                                {
                                                    bWillSend = true;
                                                }
                                            }
                                            break;
                                    }
                                }
                                break;

                            case IW_ValueCheckBase.CheckTarget.Float:
                                {
                                    bGetResult = valueCheckLoadValueStore.GetFloat(out checkF,
                                       addValue.TargetAssign);

                                    switch (addValue.Operate)
                                    {
                                        case IW_GimmickAction_FlagStore.OperateType.Same:
                                            {
                                                // This is exact float equality, so a stored value
                                                // that differs only by rounding, such as 0.1f + 0.2f
                                                // against 0.3f, counts as different and is sent.
                                                if (checkF == addValue.FloatValue)
                                                {
                                                    bWillSend = true;
                                                }
                                            }
                                            break;

                                        case IW_GimmickAction_FlagStore.OperateType.ProcessingRate:
                                        case IW_GimmickAction_FlagStore.OperateType.DifferenceFrom:
                                            {
                                                if (addValue.FloatValue == 0)
                                                {
                                                    bWillSend = true;
                                                }
                                            }
                                            break;

                                        case IW_GimmickAction_FlagStore.OperateType.BitON:
                                        case IW_GimmickAction_FlagStore.OperateType.BitOFF:
                                            {
                                                // For float slots the bit operations set bGetResult
                                                // without reading the slot, and the edit step has no
                                                // case for them. The temporary array is then sent
                                                // with the loaded values unchanged.
                                                bGetResult = true;
                                            }
                                            break;
                                    }
                                }
                                break;

                            case IW_ValueCheckBase.CheckTarget.String:
                                {
                                    // For string slots only Same compares values; the string
                                    // comparison is ordinal and case-sensitive.
                                    bGetResult = valueCheckLoadValueStore.GetString(out checkS,
                                   addValue.TargetAssign);

                                    switch (addValue.Operate)
                                    {
                                        case IW_GimmickAction_FlagStore.OperateType.Same:
                                            {
                                                if (checkS == addValue.StringValue)
                                                {
                                                    bWillSend = true;
                                                }
                                            }
                                            break;

                                        case IW_GimmickAction_FlagStore.OperateType.ProcessingRate:
                                        case IW_GimmickAction_FlagStore.OperateType.DifferenceFrom:
                                        case IW_GimmickAction_FlagStore.OperateType.BitON:
                                        case IW_GimmickAction_FlagStore.OperateType.BitOFF:
                                            {
                                                // Like the float bit operations, these set
                                                // bGetResult directly, and the edit step has no
                                                // string case for them.
                                                bGetResult = true;
                                            }
                                            break;
                                    }
                                }
                                break;
                        }

                        //送信可能
                        if (bGetResult)
                        {
                            // Reached only when the read succeeded or was forced; a failed read
                            // ends here silently.
                            if (!bWillSend)
                            {
                                //内容を引き継ぐ
                                valueCheckLoadValueStore.LoadValueToTemporary();

                                // The edit reads the current value again and writes the result
                                // into the temporary slot only. For example, a stored 5 with
                                // ProcessingRate 3 becomes 8, and with DifferenceFrom 3 it becomes
                                // 2.
                                switch (addValue.TargetType)
                                {
                                    case IW_ValueCheckBase.CheckTarget.Int:
                                        {
                                            switch (addValue.Operate)
                                            {
                                                case IW_GimmickAction_FlagStore.OperateType.Same:
                                                    {
                                                        valueCheckLoadValueStore.SetTemporaryInt(addValue.IntValue, addValue.TargetAssign);
                                                    }
                                                    break;
                                                case IW_GimmickAction_FlagStore.OperateType.BitON:
                                                    {
                                                        valueCheckLoadValueStore.GetInt(out checkI, addValue.TargetAssign);
                                                        // OR sets the requested bits and leaves the others
                                                        // as they were.
                                                        checkI |= addValue.IntValue;
                                                        valueCheckLoadValueStore.SetTemporaryInt(checkI, addValue.TargetAssign);
                                                    }
                                                    break;
                                                case IW_GimmickAction_FlagStore.OperateType.BitOFF:
                                                    {
                                                        valueCheckLoadValueStore.GetInt(out checkI, addValue.TargetAssign);
                                                        // AND with the complement clears the requested bits
                                                        // and keeps the rest.
                                                        checkI &= ~addValue.IntValue;
                                                        valueCheckLoadValueStore.SetTemporaryInt(checkI, addValue.TargetAssign);
                                                    }
                                                    break;
                                                case IW_GimmickAction_FlagStore.OperateType.ProcessingRate:
                                                    {
                                                        valueCheckLoadValueStore.GetInt(out checkI, addValue.TargetAssign);
                                                        checkI += addValue.IntValue;
                                                        valueCheckLoadValueStore.SetTemporaryInt(checkI, addValue.TargetAssign);
                                                    }
                                                    break;
                                                case IW_GimmickAction_FlagStore.OperateType.DifferenceFrom:
                                                    {
                                                        valueCheckLoadValueStore.GetInt(out checkI, addValue.TargetAssign);
                                                        checkI -= addValue.IntValue;
                                                        valueCheckLoadValueStore.SetTemporaryInt(checkI, addValue.TargetAssign);
                                                    }
                                                    break;
                                            }
                                        }
                                        break;

                                    case IW_ValueCheckBase.CheckTarget.Float:
                                        {
                                            switch (addValue.Operate)
                                            {
                                                case IW_GimmickAction_FlagStore.OperateType.Same:
                                                    {
                                                        valueCheckLoadValueStore.SetTemporaryFloat(addValue.FloatValue, addValue.TargetAssign);
                                                    }
                                                    break;
                                                case IW_GimmickAction_FlagStore.OperateType.ProcessingRate:
                                                    {
                                                        // Float ProcessingRate and DifferenceFrom add and
                                                        // subtract just like the int case.
                                                        valueCheckLoadValueStore.GetFloat(out checkF, addValue.TargetAssign);
                                                        checkF += addValue.FloatValue;
                                                        valueCheckLoadValueStore.SetTemporaryFloat(checkF, addValue.TargetAssign);
                                                    }
                                                    break;
                                                case IW_GimmickAction_FlagStore.OperateType.DifferenceFrom:
                                                    {
                                                        valueCheckLoadValueStore.GetFloat(out checkF, addValue.TargetAssign);
                                                        checkF -= addValue.FloatValue;
                                                        valueCheckLoadValueStore.SetTemporaryFloat(checkF, addValue.TargetAssign);
                                                    }
                                                    break;
                                            }
                                        }
                                        break;

                                    case IW_ValueCheckBase.CheckTarget.String:
                                        {
                                            switch (addValue.Operate)
                                            {
                                                case IW_GimmickAction_FlagStore.OperateType.Same:
                                                    {
                                                        // Same is the only string edit; it replaces the
                                                        // slot's whole text.
                                                        valueCheckLoadValueStore.SetTemporaryString(addValue.StringValue, addValue.TargetAssign);
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                }
                                //キャスト判定
                                if (NeedCast(gimmick))
                                {
                                    // The whole temporary array is sent, not only the edited slot,
                                    // so the other slots carry the values loaded just above.
                                    SendFlagStore(
                                   receiver,
                                    valueCheckLoadValueStore.TemporaryArray,
                                    gimmick.CastType == IW_CastType.Only);
                                }
                                else
                                {
                                    //シンクロにかかわらず処理は行う
                                    SetFlagStore(
                                   receiver,
                                    valueCheckLoadValueStore.TemporaryArray);
                                }
                            }
                            else
                            {
                                // Reached when the compare step found the slot already in the
                                // requested state.
                                Debug.Log("同じ状態なので送信しません");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// WEBPageを表示する
        /// </summary>
        private void WebPageDisplayAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Web page displays are driven one receiver at a time. WebPageOperation decides,
            // through its ref arguments, whether to send and which visibility and URL index to
            // use. The viewer flag from IsUseViewer is passed unchanged to the send and set calls.
            IW_GimmickAction_WebPageDisplay webDisplay = (IW_GimmickAction_WebPageDisplay)action;

            // Read once, so every receiver in this call uses the same viewer mode.
            bool viewer = webDisplay.IsUseViewer();

            //配列の数回す


            foreach (var receiver in webDisplay.GetReceiver())
            {
                // A null receiver is skipped before TryGetComponent, as in the other
                // loops.
                if (receiver != null && receiver.TryGetComponent(out IW_WebPageDisplay webPageDisplay))
                {
                    //ディスプレイを取得
                    //見本データを取る
                    bool isDisplay = webPageDisplay.IsDisplayed();
                    // The current index and the count are snapshots of this receiver; the new
                    // values come only through the ref arguments below.
                    int currentPage = webPageDisplay.CurrentAssign();
                    int maxPage = webPageDisplay.MaxURLNum();

                    //別の変数を用意して、処理を行う
                    bool newIsDisplay = false;
                    int newCurrentPage = 0;
                    // Nothing is sent or applied unless WebPageOperation, or the viewer override
                    // below, sets this to true.
                    bool bNeedSend = false;

                    // WebPageOperation gets both the action and the display, so it can read
                    // further settings of its own beyond the operation and URLAssign passed here.
                    WebPageOperation(
                        webDisplay,
                        webPageDisplay,
                        webDisplay.OperateAction,
                        webDisplay.URLAssign,
                        ref bNeedSend,
                        ref newIsDisplay,
                        ref newCurrentPage);

                    if(viewer)
                    {
                        // In viewer mode the WebPage operation is overridden, but only when the
                        // action's first receiver exists and carries an IW_WebPageDisplay. It then
                        // forces the display on and a send.
                        if (webDisplay.OperateAction == IW_GimmickAction_WebPageDisplay.Operation.WebPage &&
                        webDisplay.GetReceiver().Count > 0 && webDisplay.GetReceiver()[0] != null && webDisplay.GetReceiver()[0].TryGetComponent(out IW_WebPageDisplay display))
                        {
                            newIsDisplay = true;
                            // The index copied is that of the receiver being looped over
                            // (webPageDisplay), not that of the first receiver tested in the
                            // condition.
                            newCurrentPage = webPageDisplay.CurrentAssign();
                            maxPage = webPageDisplay.MaxURLNum();
                            bNeedSend = true;
                        }
                    }

                    if (bNeedSend)
                    {
                        if (NeedCast(gimmick))
                        {
                            // The flag is true when CastType is Only, as in the other handlers.
                            SendWebViewDisplay(receiver, newIsDisplay, newCurrentPage, viewer, gimmick.CastType == IW_CastType.Only);
                        }
                        else
                        {
                            // Local path; the final argument is always true here.
                            SetWebPageDisplay(receiver, newIsDisplay, newCurrentPage, viewer, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// レンダラーの表示を変化させます
        /// </summary>
        private void SetRendererVisibilityAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Sets every receiver's renderer visibility to the action's IsOn, either by sending it
            // or by applying it directly.
            IW_GimmickAction_RendererVisibility rendererVisibility = (IW_GimmickAction_RendererVisibility)action;

            foreach (var receiver in rendererVisibility.GetReceiver())
            {
                //キャスト判定
                if (NeedCast(gimmick))
                {
                    SendRendererVisibility(
                        receiver, 
                        rendererVisibility.IsOn,
                        gimmick.CastType == IW_CastType.Only);
                }
                else
                {
                    //シンクロにかかわらず処理は行う
                    SetRendererVisibility(
                        receiver,
                        rendererVisibility.IsOn);
                }
            }
        }
        
        /// <summary>
        /// WebVideoを表示する
        /// </summary>
        private void SetWebVideoPlayerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Unlike the other handlers, both the cast and the local case go through
            // SetWebVideoPlayer, with the inverted NeedCast result as its last argument. CastType
            // Only is not passed here.
            IW_GimmickAction_WebVideoPlayer webVideo = (IW_GimmickAction_WebVideoPlayer)action;

            foreach (var receiver in webVideo.GetReceiver())
            {
                // The current time goes into exactly one of two slots. With a current time of
                // 50.0, URLSet passes (0, 50.0) and any other operation passes (50.0, 0).
                double opereteTime = webVideo.Operation == IW_GimmickAction_WebVideoPlayer.VideoOperation.URLSet ? 0 : IWTime.CurrentTime;
                double operateTime2 = webVideo.Operation == IW_GimmickAction_WebVideoPlayer.VideoOperation.URLSet ? IWTime.CurrentTime : 0;

                // The operation enum is narrowed to a byte, so its values must fit in 0 to 255.
                SetWebVideoPlayer(
                    receiver, 
                    (byte)webVideo.Operation,
                    opereteTime,
                    operateTime2,
                    !NeedCast(gimmick));
            }
        }

        /// <summary>
        /// ログをサーバーに送る
        /// </summary>
        private void SendLogKeyAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Posts the action's log key to the action_log/send endpoint with the event id, the
            // room UUID and a local timestamp. It does not touch any receivers.
            IW_GimmickAction_SendLogKey sendLogKey = (IW_GimmickAction_SendLogKey)action;

            // Stays 0 when there is no UserInfoManager instance or it holds no event ticket info.
            int eventID = 0;

            EventTicketInfo eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo;
            if (eventTicketInfo != null)
            {
                eventID = eventTicketInfo.eventId;
            }
            // The room UUID is read without null checks, so a RoomInfoManager instance with
            // roomInfo set must exist before this runs. The timestamp is the local clock with no
            // time zone, in 24-hour form.
            var formData = LogKeyContainer.GetRequestData(eventID, SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid, sendLogKey.Log, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // The request is fire-and-forget: the success callback is empty, and nothing here
            // waits on it.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "action_log/send",
                WebRequestManager.ReceiveType.Json,
                formData,
                () =>
                {

                },
                (int errorCode, ErrorContainer container) =>
                {
                    // On failure the error code and container are ignored; only FailedNextRequest
                    // is called on the manager.
                    SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                }
            );


        }


        /// <summary>
        /// ImageFullScreenViewを表示する
        /// </summary>
        private void SetImageFullScreenAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Opens the action's texture full-screen on this client only. There are no receivers
            // or cast check, and the other three arguments are fixed at null, -1 and an empty
            // string.
            IW_GimmickAction_ImageFullScreenView imageFull = (IW_GimmickAction_ImageFullScreenView)action;

            SetSingleImageView(imageFull.DisplayTexture, null, -1, "");
        }

        /// <summary>
        /// PDFFullScreenViewを表示する
        /// </summary>
        private void SetPDFFullScreenAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Opens the action's PDF display full-screen, on this client only, with no receivers
            // or cast check.
            IW_GimmickAction_PDFFullScreenView imageFull = (IW_GimmickAction_PDFFullScreenView)action;

            SetPDFFullScreenView(imageFull.PDFDisplay);
        }

        /// <summary>
        /// PaymentWindowを開く
        /// </summary>
        private void SetPaymentAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The payment fields are only written to the log; the window is opened only for the
            // Shopify type with a non-empty URL.
            IW_GimmickAction_Payment payment = (IW_GimmickAction_Payment)action;

            Debug.Log("GimmickID " + payment.GimmickName);
            Debug.Log("productId " + payment.ProductID);
            Debug.Log("text " + payment.FlavorText);
            Debug.Log("price " + payment.Price);
            Debug.Log("Type " + payment.PayType);
            Debug.Log("URL " + payment.URL);

            if (payment != null && payment.PayType == IW_PaymentType.Shopify && !string.IsNullOrEmpty(payment.URL))
            {
                // The action's own GameObject is passed along with the URL. Payment types other
                // than Shopify get no further handling here.
                SingletonMonoBehaviour<ShopifyECManager>.Instance
                    .CoolShopifyECGimmick(action.gameObject, payment.URL);
            }
        }

        /// <summary>
        /// セーブデータを初期化する
        /// </summary>
        private void SetSaveDataUpdateAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Applies the action's command to one sub key of its save data, and returns with an
            // error log if the save data or the sub key is missing.
            IW_GimmickAction_SaveDataUpdate saveDataUpdate = (IW_GimmickAction_SaveDataUpdate)action;



            //ターゲットが無かったら処理を終わる
            if (saveDataUpdate.SaveData == null)
            {
                // The error names the firing gimmick's object, not the action's.
                Debug.LogError("セーブデータのターゲットがありません gameObject名 " + gimmick.gameObject.name);

                return;
            }

            var saveData = saveDataUpdate.SaveData;
            if (saveData == null)
            {
                Debug.LogError("Key not found " + saveDataUpdate.gameObject.name);
                return;
            }
            // The sub key is looked up on the save data by the action's SubKey; a missing sub key
            // ends the call with an error log.
            var subKeyData = saveData.FindSubKey(saveDataUpdate.SubKey);
            if (subKeyData == null)
            {
                Debug.LogError("SubKey not found " + saveDataUpdate.SubKey);
                return;
            }

            if (saveDataUpdate.Command != IW_SaveDataElementType.Clear) //保存方式指定がClears以外のとき
            {
                // Every command except Clear goes through SendUpdateSaveData together with the
                // action's Point.
                SendUpdateSaveData(saveData, saveData.Key, saveDataUpdate.Command, subKeyData, saveDataUpdate.Point); //新保存メソッドだよ！
            }
            else //保存方式指定がClearsのとき
            {
                if (saveDataUpdate.IsFail) //失敗ならFailだね
                {
                    // With Clear and IsFail set, the compatibility call records Fail and Point is
                    // not used.
                    SendUpdateSaveDataOld(saveData, saveData.Key, IW_SaveDataElementType.Fail, subKeyData); //互換メソッドだよ！
                }
                else //そうでなければクリアしたので
                {
                    // Otherwise Clear records the save data's own ElementType through the
                    // compatibility call, again without Point.
                    SendUpdateSaveDataOld(saveData, saveData.Key, saveData.ElementType, subKeyData); //互換メソッドだよ！
                }
            }
        }

        /// <summary>
        /// セーブデータランキングを扱う
        /// </summary>
        private void SetSaveDataRankingAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // Dispatches on RankType. Myself and Get hand the ranking data or the action to their
            // own helpers. Update requests fresh data and then opens the ranking popup. Any other
            // RankType value does nothing.
            IW_GimmickAction_SaveDataRanking saveDataRanking = (IW_GimmickAction_SaveDataRanking)action;

            switch (saveDataRanking.RankType)
            {
                case global::IwSdk.Component.Gimmick.Action.IW_GimmickAction_SaveDataRanking.RankingType.Myself:
                    {
                        //自分のランキングウィンドウを開く
                        CallMyselfWindow(saveDataRanking.GetSaveDataRanking());
                    }
                    break;
                case global::IwSdk.Component.Gimmick.Action.IW_GimmickAction_SaveDataRanking.RankingType.Get:
                    {
                        //リクエストを送る
                        SendMakeRankingRequest(saveDataRanking);
                    }
                    break;
                case global::IwSdk.Component.Gimmick.Action.IW_GimmickAction_SaveDataRanking.RankingType.Update:
                    {
                        // With no ranking data attached, Update does nothing at all.
                        if (saveDataRanking.GetSaveDataRanking() != null)
                        {
                            //アップデートができれば
                            if (saveDataRanking.GetSaveDataRanking().IsUpdateOK())
                            {
                                // The restrict timer starts before the request is made, so it runs
                                // whether or not the request succeeds.
                                saveDataRanking.GetSaveDataRanking().StartRestrictTimer();

                                //Getを先にリクエストする
                                RequestRankingGet(saveDataRanking.GetSaveDataRanking()
                              ,
                              (IW_SaveRanking rank) =>
                              {
                                  //ランキングウィンドウを開く
                                  RankingWindow window = (RankingWindow)PopupManager.Instance.OpenPopup("Prefab/Menu/Ranking/RankingWindow", false, false);
                                  // The window is initialised with the ranking passed to the
                                  // callback; if there is no RankingUIManager instance, the popup
                                  // stays open without being initialised.
                                  SingletonMonoBehaviour<RankingUIManager>.Instance?.Initialize(window, rank);
                              });

                            }
                            else
                            {
                                // When IsUpdateOK is false, no request is sent: the error is
                                // logged and the window opens with the ranking data already held.
                                Debug.LogError("更新間隔が短すぎました " + saveDataRanking.GetSaveDataRanking().RankingKey);

                                //ランキングウィンドウを開く
                                RankingWindow window = (RankingWindow)PopupManager.Instance.OpenPopup("Prefab/Menu/Ranking/RankingWindow", false, false);
                                // The cast to RankingWindow throws if the popup at that path is of
                                // another type; the same holds in the callback above.
                                SingletonMonoBehaviour<RankingUIManager>.Instance?.Initialize(window, saveDataRanking.GetSaveDataRanking());
                            }
                        }
                    }
                    break;
            }
        }
    }
}
