/*
 * Exposes in-game Kakao service calls to game code, each as a private synchronous request with two
 * public callback overloads. Every private method sends a method string and an empty parameter
 * dictionary through InterfaceBroker.Request. A parser lambda turns the reply into a typed value,
 * and the method returns the result of Acquire. The public overloads hand that private method and
 * the caller's callback to Async.RunAsync. The status reply is wrapped in NZKakaoIngameStatus,
 * which at construction wraps its nested with_game dictionary in NZKakaoWithGame.
 */
using System;
using System.Collections.Generic;
using Valrinor;
using Valrinor.Internal;
using Valrinor.SDK.Internal;
using GalraLin.SDK;

namespace Valrinor.SDK.Kakao.Ingame
{
	/// <summary>
	/// Holds no state. Every member is static, so an instance made by the public constructor has
	/// nothing of its own to call.
	/// </summary>
	public class NZKakaoIngameService
	{
        public NZKakaoIngameService()
        {
        }

        // ========================================================
        #region - public static methods
        // ========================================================
        #region - RequestIngameStatus
        private static NZResult<NZKakaoIngameStatus> RequestIngameStatus()
        {
            // The Logger is disposed when this block exits, so its scope covers the broker
            // request, the parser and Acquire, including an exception thrown from any of them.
            using (new Logger())
            {
                // Request receives the method string, a factory for an empty parameter dictionary
                // and a parser taking code, description and contents. Acquire's value is returned
                // directly as the typed result.
                return InterfaceBroker.Request<NZKakaoIngameStatus>(
                    "Valrinor://KakaoIngameService.requestIngameStatus",
                    () => { return new Dictionary<string, object>(); },
                    (int code, string description, Dictionary<string, object> contents) =>
                    {
                        // On success the reply must hold a Dictionary<string, object> under
                        // ingameStatus. A missing key throws KeyNotFoundException and a different
                        // type throws InvalidCastException. Any other code yields a null status.
                        if (code == NZResult.NZResultCode.Success)
                            return new NZKakaoIngameStatus((Dictionary<string, object>)contents["ingameStatus"]);
                        else
                            return null;
                    }
                ).Acquire();
            }
        }
        /// <summary>
        /// 인게임 타겟팅 상태 요청.
        /// </summary>
        public static void RequestIngameStatus(
            Action<NZResult<NZKakaoIngameStatus>> callback
        )
        {
            // C# binds this call to the parameterless private overload, so the lambda runs the
            // request rather than recursing into this public method.
            Async.RunAsync<NZKakaoIngameStatus>(
                () => { return RequestIngameStatus(); },
                callback
            );
        }
        /// <summary>
        /// Runs the same private request for callers whose callback takes the result and the status
        /// as two separate arguments.
        /// </summary>
        public static void RequestIngameStatus(
            Action<NZResult, NZKakaoIngameStatus> callback
        )
        {
            Async.RunAsync<NZKakaoIngameStatus>(
                () => { return RequestIngameStatus(); },
                callback
            );
        }
        #endregion

        #region - ShowIngameWebViewButton
        /// <summary>
        /// Has the same shape as the status request, but the reply's result entry is unboxed to
        /// int.
        /// </summary>
        private static NZResult<int> ShowIngameWebViewButton()
        {
            using (new Logger())
            {
                return InterfaceBroker.Request<int>(
                    "Valrinor://KakaoIngameService.showIngameWebViewButton",
                    () => { return new Dictionary<string, object>(); },
                    (int code, string description, Dictionary<string, object> contents) =>
                    {
                        if (code == NZResult.NZResultCode.Success)
                        {
                            // The unboxing cast needs a boxed int exactly. A boxed long or double
                            // under result throws InvalidCastException even when the number would
                            // fit in an int.
                            return (int)contents["result"];
                        }
                        else
                            return 0;
                    }
                ).Acquire();
            }
        }
        public static void ShowIngameWebViewButton(
            Action<NZResult<int>> callback
        )
        {
            // Both public overloads run the same private call and differ only in the callback
            // shape they accept.
            Async.RunAsync<int>(
                () => { return ShowIngameWebViewButton(); },
                callback
            );
        }
        public static void ShowIngameWebViewButton(
            Action<NZResult, int> callback
        )
        {
            Async.RunAsync<int>(
                () => { return ShowIngameWebViewButton(); },
                callback
            );
        }
        #endregion

        #region - HideIngameWebViewButton
        /// <summary>
        /// Mirrors ShowIngameWebViewButton with a different method string. A failed code yields 0,
        /// so the int alone cannot tell failure from a successful reply of 0.
        /// </summary>
        private static NZResult<int> HideIngameWebViewButton()
        {
            using (new Logger())
            {
                return InterfaceBroker.Request<int>(
                    "Valrinor://KakaoIngameService.hideIngameWebViewButton",
                    () => { return new Dictionary<string, object>(); },
                    (int code, string description, Dictionary<string, object> contents) =>
                    {
                        if (code == NZResult.NZResultCode.Success)
                        {
                            return (int)contents["result"];
                        }
                        else
                            return 0;
                    }
                ).Acquire();
            }
        }
        public static void HideIngameWebViewButton(
            Action<NZResult<int>> callback
        )
        {
            Async.RunAsync<int>(
                () => { return HideIngameWebViewButton(); },
                callback
            );
        }
        public static void HideIngameWebViewButton(
            Action<NZResult, int> callback
        )
        {
            Async.RunAsync<int>(
                () => { return HideIngameWebViewButton(); },
                callback
            );
        }
        #endregion

        #region - ShowPlusFriendView
        /// <summary>
        /// Follows the same pattern, requesting the plus friend view. The reply's result entry must
        /// be a boxed int.
        /// </summary>
        private static NZResult<int> ShowPlusFriendView()
        {
            using (new Logger())
            {
                return InterfaceBroker.Request<int>(
                    "Valrinor://KakaoIngameService.showPlusFriendView",
                    () => { return new Dictionary<string, object>(); },
                    (int code, string description, Dictionary<string, object> contents) =>
                    {
                        if (code == NZResult.NZResultCode.Success)
                        {
                            return (int)contents["result"];
                        }
                        else
                            return 0;
                    }
                ).Acquire();
            }
        }
        public static void ShowPlusFriendView(
            Action<NZResult<int>> callback
        )
        {
            Async.RunAsync<int>(
                () => { return ShowPlusFriendView(); },
                callback
            );
        }
        public static void ShowPlusFriendView(
            Action<NZResult, int> callback
        )
        {
            Async.RunAsync<int>(
                () => { return ShowPlusFriendView(); },
                callback
            );
        }
        #endregion

        #region - ShowIngameWebView
        /// <summary>
        /// Follows the same pattern for the in-game web view itself, with the same int unboxing
        /// rule on result.
        /// </summary>
        private static NZResult<int> ShowIngameWebView()
        {
            using (new Logger())
            {
                return InterfaceBroker.Request<int>(
                    "Valrinor://KakaoIngameService.showIngameWebView",
                    () => { return new Dictionary<string, object>(); },
                    (int code, string description, Dictionary<string, object> contents) =>
                    {
                        if (code == NZResult.NZResultCode.Success)
                        {
                            return (int)contents["result"];
                        }
                        else
                            return 0;
                    }
                ).Acquire();
            }
        }
        public static void ShowIngameWebView(
            Action<NZResult<int>> callback
        )
        {
            Async.RunAsync<int>(
                () => { return ShowIngameWebView(); },
                callback
            );
        }
        public static void ShowIngameWebView(
            Action<NZResult, int> callback
        )
        {
            Async.RunAsync<int>(
                () => { return ShowIngameWebView(); },
                callback
            );
        }
        #endregion

        #region - IsEnableNewBadge
        /// <summary>
        /// Follows the same pattern but returns bool. The false returned on a failed code cannot be
        /// told apart from a successful false reply.
        /// </summary>
        private static NZResult<bool> IsEnableNewBadge()
        {
            using (new Logger())
            {
                return InterfaceBroker.Request<bool>(
                    "Valrinor://KakaoIngameService.isEnableNewBadge",
                    () => { return new Dictionary<string, object>(); },
                    (int code, string description, Dictionary<string, object> contents) =>
                    {
                        if (code == NZResult.NZResultCode.Success)
                        {
                            // The result entry must be a boxed bool. Any other boxed type throws
                            // on unboxing.
                            return (bool)contents["result"];
                        }
                        else
                            return false;
                    }
                ).Acquire();
            }
        }
        public static void IsEnableNewBadge(
            Action<NZResult<bool>> callback
        )
        {
            Async.RunAsync<bool>(
                () => { return IsEnableNewBadge(); },
                callback
            );
        }
        public static void IsEnableNewBadge(
            Action<NZResult, bool> callback
        )
        {
            Async.RunAsync<bool>(
                () => { return IsEnableNewBadge(); },
                callback
            );
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Gives read-only access to the ingameStatus dictionary from the reply. Plain values are
    /// looked up on each property access, while the nested with_game dictionary is wrapped once at
    /// construction.
    /// </summary>
    public sealed class NZKakaoIngameStatus : NZObject<string, Object>
    {
        /// <summary>
        /// These keys must match the entry names in the reply exactly. A mismatch falls through to
        /// the property's default value.
        /// </summary>
        static readonly string keyWithGame = "with_game";
        static readonly string keyNewAgreementTalkVersion = "new_agreement_talk_version";
        static readonly string keyEnablePlusFriendPage = "enable_plus_friend_page";

        /// <summary>
        /// Assigned once by BuildSubitems during construction and never replaced, so every read
        /// returns the same wrapper.
        /// </summary>
        NZKakaoWithGame _withGame = null;

        /// <summary>
        /// The base constructor runs before BuildSubitems, so the base has already received dic
        /// when the nested entry is read.
        /// </summary>
        internal NZKakaoIngameStatus(Dictionary<string, object> dic) : base(dic) => BuildSubitems();

        public NZKakaoWithGame withGame
        {
            get { return _withGame; }
        }
        /// <summary>
        /// 새 ‘카카오톡 게임 약관 동의’ 버전
        /// </summary>
        public string newAgreementTalkVersion
        {
            // Passes null as the default, so a reply without this entry reads as null rather than
            // an empty string.
            get { return this.GetValueOrDefault<string, string>(keyNewAgreementTalkVersion, null); }
        }
        /// <summary>
        /// 플러스친구 탭 사용 여부
        /// </summary>
        public bool enablePushFriendPage
        {
            // Reads the enable_plus_friend_page entry and passes false as the default.
            get { return this.GetValueOrDefault<string, bool>(keyEnablePlusFriendPage, false); }
        }
        void BuildSubitems()
        {
            // The with_game value must be a Dictionary<string, object> or null. Any other type
            // throws InvalidCastException here, which makes the whole status construction fail
            // inside the RequestIngameStatus parser.
            _withGame = new NZKakaoWithGame((Dictionary<string, object>)this[keyWithGame]);
        }
    }

    /// <summary>
    /// Gives read-only access to the with_game dictionary. Each property looks up its entry on
    /// access and supplies a typed default.
    /// </summary>
    public sealed class NZKakaoWithGame : NZObject<string, Object>
    {
        static readonly string keyIsShowNewBadge = "is_show_new_badge";
        static readonly string keyLastModifiedAt = "last_modified_at";
        static readonly string keyHomeUrl = "home_url";

        /// <summary>
        /// Adds no state of its own, so all reads go through the dictionary handed to the base.
        /// </summary>
        internal NZKakaoWithGame(Dictionary<string, object> dic) : base(dic) { }

        /// <summary>
        /// 플러스친구에서 최초 등록한 인게임 타겟팅 최상위 배너인지 여부
        /// </summary>
        public bool isShowNewBadge
        {
            // Passes false as the default for a missing badge flag.
            get { return this.GetValueOrDefault<string, bool>(keyIsShowNewBadge, false); }
        }
        /// <summary>
        /// 최상위 배너 이미지가 변경된 시간
        /// </summary>
        public long lastModifiedAt
        {
            // Passes 0 as the default, so a missing timestamp reads as 0.
            get { return this.GetValueOrDefault<string, long>(keyLastModifiedAt, 0); }
        }
        /// <summary>
        /// 인게임 홈 URL
        /// </summary>
        public string homeUrl
        {
            // Passes null as the default, so callers must handle a missing home URL.
            get { return this.GetValueOrDefault<string, string>(keyHomeUrl, null); }
        }
    }
}
