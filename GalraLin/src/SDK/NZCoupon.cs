/*
 * Redeems a coupon code through the core session. It stops early through AssertCallback when the
 * player is not authorized or the code is null or empty, then sends a coupon request. Before the
 * callback runs, the response handler replaces the result's message with the text
 * NZCouponErrorMessage gives for the result code.
 */
using System;
using GalraLin.Common;
using GalraLin.Internal;
using GalraLin.SDK.Message;

namespace GalraLin.SDK
{
	public sealed class NZCoupon
	{
		public static void UseCoupon(string couponCode, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback<NZResult> (NZCore.instance.isAuthorized, new NZResult (NZResult.NZResultCode.NotAuthorized), callback))
				return;

			if (NZCore.instance.AssertCallback<NZResult> (!string.IsNullOrEmpty (couponCode), new NZResult (NZResult.NZResultCode.InvalidParameter, "couponCode is invalid"), callback))
				return;

			NZSessionRequest request = NZSessionRequest.UseCouponRequest(couponCode);
			NZCore.instance.SendRequest (request, (result, content) => {
				try
				{
					if(result.isSuccess)
						NZDebug.Debug("NZCoupon::UseCoupon result : "+ result.ToString());
					else 
						NZDebug.Error("NZCoupon::UseCoupon result : "+ result.ToString());

				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
				}
			
				// This runs after the try/catch, so a ClientException's exception text is replaced
				// here as well.
				result.message = NZCouponErrorMessage.Get(result.code);

				if(callback != null)
					callback(result);	
			});
		}
	}
}
