using System.Collections.Generic;
using Valrinor.Internal;
using Valrinor.SDK.Internal;
using GalraLin.SDK;

namespace Valrinor.SDK
{
    public sealed class NZTerms
    {
        /// <summary>
        /// 서비스 이용약관 코드
        /// </summary>
        public static readonly string TermsCodeService = "E001";
        /// <summary>
        /// 개인정보 수집 및 이용동의 코드
        /// </summary>
        public static readonly string TermsCodePrivacy = "E002";
        /// <summary>
        /// 플레이어 맞춤형 푸시 수신동의 코드
        /// </summary>
        public static readonly string TermsCodePushPlayer = "N002";
        /// <summary>
        /// 야간 푸시 수신동의 코드
        /// </summary>
        public static readonly string TermsCodePushNight = "N003";
        public static bool hasNewTerms
        {
            get
            {
                return InterfaceBroker.Request<bool>("Valrinor://Terms.hasNewTerms", () =>
                {
                    return new Dictionary<string, object>();
                }, (code, description, contents) =>
                {
                    // A failed request or a missing "hasNewTerms" reads as false.
                    if (code == NZResult.NZResultCode.Success && contents != null && contents.ContainsKey("hasNewTerms"))
                    {
                        return (bool)contents["hasNewTerms"];
                    }
                    return false;
                }).Acquire(false).content;
            }
        }
        public static string termsVersion
        {
            get
            {
                return InterfaceBroker.Request<string>("Valrinor://Terms.getTermsVersion", () =>
                {
                    return new Dictionary<string, object>();
                }, (code, description, contents) =>
                {
                    // Like hasNewTerms, a failed request or a missing "termsVersion" reads as null.
                    if (code == NZResult.NZResultCode.Success && contents != null && contents.ContainsKey("termsVersion"))
                    {
                        return (string)contents["termsVersion"];
                    }
                    return null;
                }).Acquire(false).content;
            }
        }
        /// <summary>
        /// Fire-and-forget; no result or callback is given back to the caller.
        /// </summary>
        public static void ShowTermsView(string termsCode)
        {
            using (new Logger())
            {
                InterfaceBroker.Request("Valrinor://Terms.showTermsView", () => {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary.Add("termsCode", termsCode);
                    return dictionary;
                }, null);
            }
        }
        /// <summary>
        /// 이용자 약관, 처리방침 동의항목
        /// </summary>
        /// <param name="termsVersion">동의서 버전</param>
        /// <param name="agreements">동의 내용 Dictionary. <br/>
        /// key는 동의서 코드, value는 동의여부. 필수 동의서를 동의하지 않을 경우 Key에 포함되지 않는다</param>
        /// <returns>결과</returns>
        public static NZResult SaveAgreement(string termsVersion, Dictionary<string, bool> agreements)
        {
            // Blocks on the response, so it must run on a worker thread; use the callback overload
            // from the main thread.
            Async.EnsureWorkerThread();
            using (new Logger())
            {
                return InterfaceBroker.Request("Valrinor://Terms.saveAgreement", () =>
                {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    // Required terms that were declined are left out of the map rather than sent
                    // as false.
                    dictionary.Add("agreements", agreements);
                    dictionary.Add("termsVersion", termsVersion);
                    return dictionary;
                }, null).Acquire(false);
            }
        }
        /// <summary>
        /// 이용자 약관, 처리방침 동의항목
        /// </summary>
        /// <param name="termsVersion">동의서 버전</param>
        /// <param name="agreements">동의 내용 Dictionary. <br/>
        /// key는 동의서 코드, value는 동의여부. 필수 동의서를 동의하지 않을 경우 Key에 포함되지 않는다</param>
        /// <param name="callback">비동기 호출시 결과를 받을 콜백</param>
        public static void SaveAgreement(string termsVersion, Dictionary<string, bool> agreements, System.Action<NZResult> callback)
        {
            // Moves the blocking save onto a worker, which satisfies EnsureWorkerThread.
            Async.RunAsync(() => { return NZTerms.SaveAgreement(termsVersion, agreements); }, callback);
        }
    }
}
