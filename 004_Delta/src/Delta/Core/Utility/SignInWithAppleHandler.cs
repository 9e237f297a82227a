/*
 * Wraps a Sign in with Apple component, which is added to this singleton's GameObject in Awake,
 * behind two calls. CheckState looks up a stored user's credential state and routes the result to
 * one of three callbacks; Login starts a sign-in and passes the resulting state and user info to
 * complete. In both, a non-empty error goes to the caller's error callback, or to an error popup
 * when none is given, and earlierVersion is handed to the component unchanged.
 */
using System;

using UnityEngine;
using UnityEngine.SignInWithApple;
using Delta.Ui.Common;



namespace Delta.Core.Utility
{
    public class SignInWithAppleHandler : SingletonMonoBehaviour<SignInWithAppleHandler>
    {
        SignInWithApple siwa;

        protected override void Awake()
        {
            base.Awake();
            // CheckState and Login use this component, so they work only after Awake has run.
            siwa = this.gameObject.AddComponent<SignInWithApple>();
        }

        public void CheckState(string userId, CheckStateDelegate authorized = null, CheckStateDelegate notFound = null, CheckStateDelegate revoked = null,
            ErrorDelegate error = null, Action earlierVersion = null)
        {
            // An empty userId logs an error and invokes no callback at all.
            if (string.IsNullOrEmpty(userId))
            {
                Debug.LogError("[SignInWithAppleHandler.CheckState] userId is null.");
                return;
            }

            siwa.GetCredentialState(userId, (SignInWithApple.CallbackArgs args) =>
            {
                if (!string.IsNullOrEmpty(args.error))
                {
                    if (error != null)
                    {
                        error.Invoke(args.error);
                    }
                    else
                    {
                        DefaultError(args.error);
                    }
                    return;
                }

                // Other states invoke nothing, and a handled state with a null callback is skipped
                // as well.
                switch (args.credentialState)
                {
                    case UserCredentialState.Authorized:
                        authorized?.Invoke(args.userInfo);
                        break;
                    case UserCredentialState.NotFound:
                        notFound?.Invoke(args.userInfo);
                        break;
                    case UserCredentialState.Revoked:
                        revoked?.Invoke(args.userInfo);
                        break;
                    default:
                        break;
                }
            }, earlierVersion);
        }

        public void Login(LoginDelegate complete, ErrorDelegate error = null, Action earlierVersion = null)
        {
            siwa.Login((SignInWithApple.CallbackArgs args) =>
            {
                if (!string.IsNullOrEmpty(args.error))
                {
                    if (error != null)
                    {
                        error.Invoke(args.error);
                    }
                    else
                    {
                        DefaultError(args.error);
                    }
                    return;
                }

                // complete is invoked without a null check, so Login requires a non-null complete.
                complete.Invoke(args.credentialState, args.userInfo);
            }, earlierVersion);
        }

        private void DefaultError(string error)
        {
            // The popup gets the error text and the title ERROR, with no actions on its continue
            // button.
            ErrorPopup.CreateTypeLocaliz(error, "ERROR").ContinueButtonSetting(null, null);
        }

        public delegate void CheckStateDelegate(UserInfo userInfo);
        public delegate void ErrorDelegate(string error);
        public delegate void LoginDelegate(UserCredentialState state, UserInfo info);
    }
}
