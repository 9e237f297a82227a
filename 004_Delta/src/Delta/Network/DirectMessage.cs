/*
 * Wraps the direct-message web API. Each public method builds a request body through its container
 * class, starts it through the shared WebRequestManager, and in the success callback parses
 * WebRequestManager.JsonText into a typed response. A result of "OK" passes __dat to the caller's
 * success callback. Any other result passes __err to the optional error callback and also opens an
 * API error popup through SetError. Send, Read, Delete and DeleteAll share the isWriting flag, so
 * only one of them can be pending at a time, while MessageList, SessionList and UserMessageLog are
 * never blocked by it.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using System;
using UnityEngine;

namespace Delta.Network
{
    /// <summary>
    /// ダイレクトメッセージ管理
    /// </summary>
    public class DirectMessage : SingletonMonoBehaviour<DirectMessage>
    {
        /// <summary>
        /// メッセージリクエストタイプ：全て削除
        /// </summary>
        public const int DM_DELETE_TYPE_ALL = 1;
        /// <summary>
        /// メッセージリクエストタイプ：指定メッセージを削除
        /// </summary>
        public const int DM_DELETE_TYPE_MESSAGE = 2;

        /// <summary>
        /// 書き込み中フラグ
        /// </summary>
        private bool isWriting = false;


        /// <summary>
        /// メッセージ送信
        /// </summary>
        /// <param name="targetCharacterUuid">宛先characterUuid</param>
        /// <param name="messageText">メッセージ内容</param>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">ネットワークエラー時のコールバック</param>
        public void Send
        (
            string targetCharacterUuid,
            string messageText,
            Action<DirectMessageSendDat> successCallback,
            Action<ErrorContainer> errorCallback = null
        )
        {
            // A write requested while another is pending is dropped silently and neither callback
            // runs, so a caller must not wait on it.
            if (isWriting == true)
            {
                return;
            }

            // Set before the request starts; it is cleared only at the end of the success
            // callback, after the caller's callback has run.
            isWriting = true;

            BaseRequestData requestData = DirectMessageSendContainer.GetRequestData
            (
                targetCharacterUuid,
                messageText
            );

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest
            (
                "direct_message/send",
                WebRequestManager.ReceiveType.Json,
                requestData,
                success: () =>
                {
                    // The response body is read from WebRequestManager.JsonText and is not passed
                    // into this callback.
                    DirectMessageSendResponse reses = DirectMessageSendContainer.GetResponse
                    (
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
                    );

                    // Only the exact string "OK" counts as success; any other result takes the
                    // error branch.
                    if (reses.__bas.result == "OK")
                    {
                        successCallback?.Invoke(reses.__dat);
                    }
                    else
                    {
                        // errorCallback is called for any non-OK API result, not only for network
                        // failures, and the popup below is shown whether or not a callback was
                        // given.
                        errorCallback?.Invoke(reses.__err);
                        SetError
                        (
                            reses.__err.errMsg,
                            reses.__err.errCode
                        );
                    }
                    // Runs after either branch, so the next write is accepted once a response has
                    // been handled.
                    isWriting = false;
                }
            );
        }

        /// <summary> 特定メッセージの既読処理 </summary>
        /// <param name="targetCharacterUuid">宛先characterUuid</param>
        /// <param name="directMessageIds">既読を行う DMのmessageID(NULLは不可だが、空配列は可能)</param>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">ネットワークエラー時のコールバック</param>
        public void Read
        (
            string targetCharacterUuid,
            int[] directMessageIds,
            Action<DirectMessageReadDat> successCallback,
            Action<ErrorContainer> errorCallback = null
        )
        {
            // Uses the same flag as Send, so a read acknowledgement is dropped while a message is
            // still being sent.
            if (isWriting == true)
            {
                return;
            }

            isWriting = true;

            // The id array is passed to the container as given.
            BaseRequestData requestData = DirectMessageReadContainer.GetRequestData
            (
                targetCharacterUuid,
                directMessageIds
            );

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest
            (
                "direct_message/read",
                WebRequestManager.ReceiveType.Json,
                requestData,
                success: () =>
                {
                    // Same parsing and branching as Send, with the read response type.
                    DirectMessageReadResponse resDat = DirectMessageReadContainer.GetResponse
                    (
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
                    );

                    if (resDat.__bas.result == "OK")
                    {
                        successCallback?.Invoke(resDat.__dat);
                    }
                    else
                    {
                        errorCallback?.Invoke(resDat.__err);
                        SetError
                        (
                            resDat.__err.errMsg,
                            resDat.__err.errCode
                        );
                    }
                    // Releases the write guard for Send, Delete and DeleteAll as well.
                    isWriting = false;
                }
            );
        }

        /// <summary> 特定メッセージを削除 </summary>
        /// <param name="targetCharacterUuid">宛先characterUuid</param>
        /// <param name="directMessageId">削除するメッセージID</param>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">ネットワークエラー時のコールバック</param>
        public void Delete
        (
            string targetCharacterUuid,
            int directMessageId,
            Action<DirectMessageDeleteDat> successCallback,
            Action<ErrorContainer> errorCallback = null
        )
        {
            // Delete and DeleteAll call the same endpoint and differ only in the id and delete
            // type they pass.
            if (isWriting == true)
            {
                return;
            }

            isWriting = true;

            // Passes the given id with DM_DELETE_TYPE_MESSAGE (2).
            BaseRequestData requestData = DirectMessageDeleteContainer.GetRequestData
            (
                targetCharacterUuid,
                directMessageId,
                DM_DELETE_TYPE_MESSAGE
            );

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest
            (
                "direct_message/delete",
                WebRequestManager.ReceiveType.Json,
                requestData,
                success: () =>
                {
                    DirectMessageDeleteResponse resDat = DirectMessageDeleteContainer.GetResponse
                    (
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
                    );

                    // On failure the popup appears even when errorCallback is null.
                    if (resDat.__bas.result == "OK")
                    {
                        successCallback?.Invoke(resDat.__dat);
                    }
                    else
                    {
                        errorCallback?.Invoke(resDat.__err);
                        SetError
                        (
                            resDat.__err.errMsg,
                            resDat.__err.errCode
                        );
                    }
                    // Cleared in both branches, as in Send.
                    isWriting = false;
                }
            );
        }

        /// <summary>
        /// 対象IDのメッセージ全てを削除する
        /// </summary>
        /// <param name="targetCharacterUuid">宛先characterUuid</param>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">ネットワークエラー時のコールバック</param>
        public void DeleteAll
        (
            string targetCharacterUuid,
            Action<DirectMessageDeleteDat> successCallback,
            Action<ErrorContainer> errorCallback = null
        )
        {
            // Also blocked while Delete or any other write is pending.
            if (isWriting == true)
            {
                return;
            }

            isWriting = true;

            // Passes 0 as the id together with DM_DELETE_TYPE_ALL (1); the response has the same
            // type as a single Delete.
            BaseRequestData requestData = DirectMessageDeleteContainer.GetRequestData
            (
                targetCharacterUuid,
                0,
                DM_DELETE_TYPE_ALL
            );

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest
            (
                "direct_message/delete",
                WebRequestManager.ReceiveType.Json,
                requestData,
                success: () =>
                {
                    DirectMessageDeleteResponse resDat = DirectMessageDeleteContainer.GetResponse
                    (
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
                    );

                    if (resDat.__bas.result == "OK")
                    {
                        successCallback?.Invoke(resDat.__dat);
                    }
                    else
                    {
                        errorCallback?.Invoke(resDat.__err);
                        SetError
                        (
                            resDat.__err.errMsg,
                            resDat.__err.errCode
                        );
                    }
                    // Releases the shared write guard.
                    isWriting = false;
                }
            );
        }

        /// <summary> メッセージ一覧 </summary>
        /// <param name="targetCharacterUuid">宛先characterUuid</param>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">ネットワークエラー時のコールバック</param>
        public void MessageList(
            string targetCharacterUuid,
            Action<DirectMessageListDat> successCallback,
            Action<ErrorContainer> errorCallback = null)
        {
            // The listing calls skip the isWriting guard, so they can run alongside a pending
            // write or alongside each other.
            BaseRequestData requestData = DirectMessageListContainer.GetRequestData
            (
                targetCharacterUuid
            );

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest
            (
                "direct_message/list",
                WebRequestManager.ReceiveType.Json,
                requestData,
                success: () =>
                {
                    DirectMessageListResponse resDat = DirectMessageListContainer.GetResponse
                    (
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
                    );

                    // As with the writes, a non-OK result reaches both errorCallback and the
                    // popup.
                    if (resDat.__bas.result == "OK")
                    {
                        successCallback?.Invoke(resDat.__dat);
                    }
                    else
                    {
                        errorCallback?.Invoke(resDat.__err);
                        SetError
                        (
                            resDat.__err.errMsg,
                            resDat.__err.errCode
                        );
                    }
                }
            );
        }

        /// <summary> ユーザー一覧のみ取得 </summary>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">ネットワークエラー時のコールバック</param>
        public void SessionList(
            Action<DirectMessageUserListDat> successCallback,
            Action<ErrorContainer> errorCallback = null)
        {
            // Takes no target; the request carries no caller-supplied fields.
            BaseRequestData requestData = DirectMessageUserListContainer.GetRequestData();

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest
            (
                "direct_message/user_list",
                WebRequestManager.ReceiveType.Json,
                requestData,
                success: () =>
                {
                    DirectMessageUserListResponse resDat = DirectMessageUserListContainer.GetResponse
                    (
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
                    );

                    // The user list is passed to the caller only when the result is "OK".
                    if (resDat.__bas.result == "OK")
                    {
                        successCallback?.Invoke(resDat.__dat);
                    }
                    else
                    {
                        errorCallback?.Invoke(resDat.__err);
                        SetError
                        (
                            resDat.__err.errMsg,
                            resDat.__err.errCode
                        );
                    }
                }
            );
        }

        /// <summary> 未読メッセージがあるかを確認する </summary>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">ネットワークエラー時のコールバック</param>
        public void UserMessageLog(
            Action<DirectMessageUserMsgLogDat> successCallback,
            Action<ErrorContainer> errorCallback = null)
        {
            // Takes no parameters, like SessionList.
            BaseRequestData requestData = DirectMessageUserMsgLogContainer.GetRequestData();

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest
            (
                "direct_message/user_message_log",
                WebRequestManager.ReceiveType.Json,
                requestData,
                success: () =>
                {
                    DirectMessageUserMsgLogResponse resDat = DirectMessageUserMsgLogContainer.GetResponse
                    (
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
                    );

                    // Same OK/error branching as every other call in this class.
                    if (resDat.__bas.result == "OK")
                    {
                        successCallback?.Invoke(resDat.__dat);
                    }
                    else
                    {
                        errorCallback?.Invoke(resDat.__err);
                        SetError
                        (
                            resDat.__err.errMsg,
                            resDat.__err.errCode
                        );
                    }
                }
            );
        }

        /// <summary>
        /// エラー表示
        /// </summary>
        /// <param name="errorcontent">エラー内容</param>
        /// <param name="errorcode">エラーコード</param>
        private void SetError(string errorcontent, int errorcode)
        {
            // Shown for every non-OK response of every method here, after the caller's error
            // callback has run.
            ErrorPopup.CreateTypeAPI
            (
                errorcontent,
                errorcode
            );
        }
    }
}
