/*
 * Last fallback for message lookups: Success (200) gets a short success word, and any other code
 * gets a generic retry message containing the code, in Korean or English per
 * NZSystem.languageCode.
 */
namespace GalraLin.SDK.Message
{
    class NZUnknownErrorMessage
    {
        public static string GetKo(int code)
        {
            if (code == NZResult.NZResultCode.Success)
                return "성공";
            else
                return string.Format("알 수 없는 오류({0})가 발생했습니다.\r\n재시도 해주세요.", code);
        }

        public static string GetEn(int code)
        {
            // Example: 9999 in English gives "Unknown error(9999) has occurred." followed by a
            // CRLF and the retry line.
            if (code == NZResult.NZResultCode.Success)
                return "Success";
            else
                return string.Format("Unknown error({0}) has occurred.\r\nPlease try again.", code);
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
