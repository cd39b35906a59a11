/*
 * Turns error codes into localized text for network failures and server timeouts, with the code
 * number filled into each message. Get picks the Korean or English table from
 * NZSystem.languageCode. Any code missing from the table is passed on to NZUnknownErrorMessage.
 * Both tables are filled once in the static constructor before first use.
 */
using System.Collections.Generic;

namespace GalraLin.SDK.Message
{
    class NZCommonErrorMessage
    {
        static NZCommonErrorMessage() {
            InitCommon();
        }

        static Dictionary<int, string> ko { get; set; }

        static Dictionary<int, string> en { get; set; }

        static void InitCommon()
        {
            ko = new Dictionary<int, string>();
            en = new Dictionary<int, string>();

            ko[NZResult.NZResultCode.NetworkFailure] = "네트워크 오류({0})입니다.";
            ko[NZResult.NZResultCode.ServerTimeout] = "네트워크 오류({0})입니다.";

            en[NZResult.NZResultCode.NetworkFailure] = "Network error({0}) has occurred.";
            en[NZResult.NZResultCode.ServerTimeout] = "Network error({0}) has occurred.";
        }

        public static string GetKo(int code)
        {
            // Example: code 1001 in English yields "Network error(1001) has occurred."
            if (ko.ContainsKey(code))
                return string.Format(ko[code], code);
            else
                return NZUnknownErrorMessage.GetKo(code);
        }

        public static string GetEn(int code)
        {
            if (en.ContainsKey(code))
                return string.Format(en[code], code);
            else
                return NZUnknownErrorMessage.GetEn(code);
        }

        public static string Get(int code)
        {
            if (NZSystem.languageCode == "ko")
                return GetKo(code);
            else
                return GetEn(code);
        }
    }
}
