/*
 * Opens support screens for customer service, notices and events through asynchronous
 * InterfaceBroker requests. Each public method forwards to a private helper, passing null when it
 * takes no callback. The helper sends either an empty dictionary or one holding the notice or
 * event key, and its parser turns a successful reply into the "deepLinkUrl" string, or null
 * otherwise. The parsed NZResult<string> is handed to the callback. The obsolete parameterless
 * ShowNoticeView instead calls InterfaceBroker.Request on the notice endpoint with a null parser.
 */
using System.Collections.Generic;
using Valrinor.Internal;
using Valrinor.SDK.Internal;
using GalraLin.SDK;

namespace Valrinor.SDK
{
    public sealed class NZSupport
    {
        /// <summary>
        /// Each helper wraps its request in a Logger that is disposed as soon as RequestAsync
        /// returns; the argument after the parser is passed as null.
        /// </summary>
        private static void _ShowCSView(System.Action<NZResult<string>> callback)
        {
            using (new Logger())
            {
                InterfaceBroker.RequestAsync<string>("Valrinor://Support.showCSView", () => {
                    return new Dictionary<string, object>();
                },
                (code, description, content) =>
                {
                    // On success, content is dereferenced without a null check, so a success reply
                    // is expected to carry a dictionary; without a "deepLinkUrl" key the result is
                    // null, the same as for any non-success code.
                    if (code == NZResult.NZResultCode.Success && content.ContainsKey("deepLinkUrl")) return (string)content["deepLinkUrl"];
                    return null;
                }, null, callback);
            }
        }
        /// <summary>
        /// 디퍼 설정에 등록된 CS View 화면을 표시합니다.
        ///  </summary>
        public static void ShowCSView()
        {
            // A null callback means the deep link result is not passed back to the caller.
            _ShowCSView(null);
        }
        /// <summary>
        /// 디퍼 설정에 등록된 CS View 화면을 표시합니다.
        /// </summary>
        /// <param name="callback">딥 링크 응답</param>
        public static void ShowCSView(System.Action<NZResult<string>> callback)
        {
            _ShowCSView(callback);
        }
        /// <summary>
        /// Nothing is parsed from this reply, so callers get no deep link; the callback overloads
        /// replace it.
        /// </summary>
        [System.Obsolete("use ShowNoticeView(Action<NZResult<string>> callback) instead")]
        public static void ShowNoticeView()
        {
            using (new Logger())
            {
                InterfaceBroker.Request("Valrinor://Support.showNoticeView", () => {
                    return new Dictionary<string, object>();
                    },
                                        null);
            }
        }
        /// <summary>
        /// noticeKey is stored as given, so a null key is still sent as a "noticeKey" entry with a
        /// null value.
        /// </summary>
        private static void _ShowNoticeView(string noticeKey, System.Action<NZResult<string>> callback)
        {
            using (new Logger())
            {
                InterfaceBroker.RequestAsync<string>("Valrinor://Support.showNoticeView", () => {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary.Add("noticeKey", noticeKey);
                    return dictionary;
                    },
                                          (code, description, content) =>
                                          {
                                              if (code == NZResult.NZResultCode.Success && content.ContainsKey("deepLinkUrl")) return (string)content["deepLinkUrl"];
                                              return null;
                                          }, null, callback);
            }
        }
        /// <summary>
        /// 디퍼 설정에 등록된 공지사항 화면을 표시합니다.
        /// </summary>
        /// <param name="noticeKey">공지사항 코드</param>
        public static void ShowNoticeView(string noticeKey)
        {
            // As with ShowCSView(), the result is dropped because no callback is given.
            _ShowNoticeView(noticeKey, null);
        }
        /// <summary>
        /// 디퍼 설정에 등록된 공지사항 화면을 표시합니다.
        /// </summary>
        /// <param name="noticeKey">공지사항 코드</param>
        /// <param name="callback">딥 링크 응답</param>
        public static void ShowNoticeView(string noticeKey, System.Action<NZResult<string>> callback)
        {
            _ShowNoticeView(noticeKey, callback);
        }
        /// <summary>
        /// Differs from the keyed helper only in sending an empty dictionary, so the request
        /// carries no "noticeKey" entry at all rather than a null one.
        /// </summary>
        private static void _ShowNoticeView(System.Action<NZResult<string>> callback)
        {
            using (new Logger())
            {
                InterfaceBroker.RequestAsync<string>("Valrinor://Support.showNoticeView", () => {
                    return new Dictionary<string, object>();
                    },
                                          (code, description, content) =>
                                          {
                                              if (code == NZResult.NZResultCode.Success && content.ContainsKey("deepLinkUrl")) return (string)content["deepLinkUrl"];
                                              return null;
                                          }, null, callback);
            }
        }
        /// <summary>
        /// 디퍼 설정에 등록된 공지사항 화면을 표시합니다.
        /// </summary>
        /// <param name="callback">딥 링크 응답</param>
        public static void ShowNoticeView(System.Action<NZResult<string>> callback)
        {
            _ShowNoticeView(callback);
        }
        /// <summary>
        /// Same shape as the notice helper, sending eventKey under "eventKey" to the event endpoint
        /// and reading "deepLinkUrl" from a successful reply.
        /// </summary>
        private static void _ShowEventView(string eventKey, System.Action<NZResult<string>> callback)
        {
            using (new Logger())
            {
                InterfaceBroker.RequestAsync<string>("Valrinor://Support.showEventView", () => {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary.Add("eventKey", eventKey);
                    return dictionary;
                    },
                                          (code, description, content) =>
                                          {
                                              if (code == NZResult.NZResultCode.Success && content.ContainsKey("deepLinkUrl")) return (string)content["deepLinkUrl"];
                                              return null;
                                          }, null, callback);
            }
        }
        /// <summary>
        /// 디퍼 설정에 등록된 이벤트 화면을 표시합니다.
        /// </summary>
        /// <param name="eventKey">이벤트 코드</param>
        public static void ShowEventView(string eventKey)
        {
            // No callback is given, so the deep link from the event screen is not returned.
            _ShowEventView(eventKey, null);
        }
        /// <summary>
        /// 디퍼 설정에 등록된 이벤트 화면을 표시합니다.
        /// </summary>
        /// <param name="eventKey">이벤트 코드</param>
        /// <param name="callback">딥 링크 응답</param>
        public static void ShowEventView(string eventKey, System.Action<NZResult<string>> callback)
        {
            _ShowEventView(eventKey, callback);
        }
    }
}
