/*
 * Static layer over NZCore for login state. It reads the current account, token and authorization
 * flag, and turns a device login or a caller-built NZAccount into a connect, infodesk update and
 * login sequence. Logout and the three unregister-style methods all end in the same NZCore Logout
 * call.
 */
using System;

using GalraLin.SDK;
using GalraLin.Internal;
using GalraLin.Common;

namespace GalraLin.SDK
{
    public sealed class NZAuth
    {
        public static NZAccount account
        {
            get
            {
                return NZCore.instance.account;
            }
        }

        /// <summary>
        /// Returns the same object as account.
        /// </summary>
        public static NZAccount idpAccount
        {
            get
            {
                return NZCore.instance.account;
            }
        }

        public static String accessToken
        {
            // Null when there is no auth data or it holds no token. Each null read also logs a
            // failure through NZClientLog, so repeated reads add repeated log entries.
            get
            {
                String token = null;
                if (NZCore.instance.authData != null)
                    token = NZCore.instance.authData.valrinorAccessToken;

                if (token == null)
                    NZClientLog.GetZatFailed();

                return token;
            }
        }

        public static String valrinorAccessToken
        {
            // Same lookup and failure logging as accessToken.
            get
            {
                String token = null;
                if (NZCore.instance.authData != null)
                    token = NZCore.instance.authData.valrinorAccessToken;

                if (token == null)
                    NZClientLog.GetZatFailed();

                return token;
            }
        }

        public static Boolean isAuthorized
        {
            get
            {
                return NZCore.instance.isAuthorized;
            }
        }

        public static void Login(String idpCode, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(!String.IsNullOrEmpty(idpCode), new NZResult(NZResult.NZResultCode.NotSupported, "Not supported idp code"), callback))
                return;

            // Beyond the emptiness check above, idpCode is not read: every accepted value leads to
            // device login. A failed device login reports IdpAuthFailure.
            NZDeviceAuth.Login(
                (isLogin, userId, accessToken) =>
                {
                    if (isLogin)
                    {
                        // If the device login reports success but gives an empty id or token, this
                        // returns null, which Authorize answers with InvalidParameter.
                        NZAccount account = NZAccount.CreateDeviceAccount(userId, accessToken);
                        NZAuth.Authorize(account, callback);

                        return;
                    }

                    NZDebug.Error("Device Login Fail.");
                    if (callback != null)
                    {
                        callback(new NZResult(NZResult.NZResultCode.IdpAuthFailure, "Device login fail"));
                    }
                }
            );
        }

        public static void Logout(Action<NZResult> callback)
        {
            NZCore.instance.Logout(callback);
        }

        /// <summary>
        /// A null account is answered by the login step with InvalidParameter. If a login already
        /// exists, this is logged before the new connection starts.
        /// </summary>
        public static void Authorize(NZAccount account, Action<NZResult> callback)
        {
            NZDebug.Verbose("NZAuth::Authorize : " + account?.idpCode);
            if (isAuthorized)
                NZClientLog.HasPrevLoginData(account);

            // An infodesk failure is reported ahead of the login result, so a success reaching the
            // caller means both steps succeeded. For example, a failed infodesk update with a
            // successful login still yields the infodesk failure.
            NZCore.instance.ConnectAndUpdateInfodeskAndLogin(account, null,
                (infodeskResult, loginResult) =>
                {
                    if (callback != null)
                        callback((!infodeskResult.isSuccess) ? infodeskResult : loginResult);
                }
            );
        }

        public static void Unauthorize(Action<NZResult> callback)
        {
           // Unauthorize, Unregister and RequestUnregister each make the same single NZCore Logout
           // call that Logout makes.
           NZCore.instance.Logout(callback);
        }

        public static void Unregister(Action<NZResult> callback)
        {
            NZCore.instance.Logout(callback);
        }

        public static void RequestUnregister(Action<NZResult> callback)
        {
            NZCore.instance.Logout(callback);
        }
    }
}
