/*
 * Maps coupon redemption result codes to Korean or English user messages, chosen by whether
 * NZSystem.languageCode is exactly "ko". Lookups fall through a chain: this class's tables first,
 * then NZCommonErrorMessage, which ends at NZUnknownErrorMessage, so every int yields some text.
 * The static constructor fills both tables before any lookup.
 */
using System.Collections.Generic;

namespace GalraLin.SDK.Message
{
    class NZCouponErrorMessage
    {
        static NZCouponErrorMessage() {
            InitCoupon();
        }

        static Dictionary<int, string> ko { get; set; }

        static Dictionary<int, string> en { get; set; }

        static void InitCoupon()
        {
            ko = new Dictionary<int, string>();
            en = new Dictionary<int, string>();

            // Several coupon codes share numbers with general codes in NZResult.NZResultCode. For
            // instance, CouponInvalid and Forbidden are both 403, so a 403 looked up here gets the
            // coupon text rather than a general one.
            ko[NZResult.NZResultCode.CouponInvalid] = "유효하지 않은 쿠폰입니다. 쿠폰정보를 확인해주세요.";
            ko[NZResult.NZResultCode.CouponUsed] = "이미 사용된 쿠폰입니다.";
            ko[NZResult.NZResultCode.CouponSoldout] = "쿠폰 수량이 모두 소진되었습니다.";
            ko[NZResult.NZResultCode.CouponExpired] = "쿠폰 유효기간이 만료되었습니다.";
            ko[NZResult.NZResultCode.CouponExceed] = "계정당 사용횟수를 초과하였습니다.";
            ko[NZResult.NZResultCode.CouponNotOwner] = "해당 쿠폰을 사용할 수 없는 계정입니다. 쿠폰 정보를 확인해주세요.";
            ko[NZResult.NZResultCode.CouponServerError] = "일시적인 오류가 발생하였습니다. 잠시 후 다시 시도해 주세요.";

            en[NZResult.NZResultCode.CouponInvalid] = "The code is invalid.  Please check it again. ";
            en[NZResult.NZResultCode.CouponUsed] = "The code has already been used.";
            en[NZResult.NZResultCode.CouponSoldout] = "Maximum redeem limit has been exceeded. This code cannot be used anymore.";
            en[NZResult.NZResultCode.CouponExpired] = "The coupon has expired.";
            en[NZResult.NZResultCode.CouponExceed] = "This account has exceeded coupon usage limit. ";
            en[NZResult.NZResultCode.CouponNotOwner] = "Current account cannot redeem the coupon code. Please confirm the coupon information. ";
            en[NZResult.NZResultCode.CouponServerError] = "A temporary error has occurred. Please try again later.";
        }

        public static string GetKo(int code)
        {
            // Coupon texts hold no {0} placeholder, so string.Format returns them unchanged and
            // the code number does not appear in the message.
            if (ko.ContainsKey(code))
                return string.Format(ko[code], code);
            else
                return NZCommonErrorMessage.GetKo(code);
        }

        public static string GetEn(int code)
        {
            if (en.ContainsKey(code))
                return string.Format(en[code], code);
            else
                return NZCommonErrorMessage.GetEn(code);
        }

        public static string Get(int code)
        {
            // Any value other than "ko", including null, selects English.
            if (NZSystem.languageCode == "ko")
                return GetKo(code);
            else
                return GetEn(code);
        }
    }
}
