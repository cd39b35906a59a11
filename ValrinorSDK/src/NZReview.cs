/*
 * Reads the review server address with an InterfaceBroker request, returning the
 * "reviewServerAddress" string, or null on failure, empty contents or a missing key.
 */
using Valrinor.SDK.Internal;
using GalraLin.SDK;

namespace Valrinor.SDK
{
    public class NZReview
    {
        public static string reviewServerAddress
        {
            get
            {
                // The argument builder returns null instead of a parameter dictionary.
                return InterfaceBroker.Request<string>("Valrinor://Review.getReviewServerAddress", () => null,
                    (code, description, contents) =>
                    {
                        if(code == NZResult.NZResultCode.Success && contents != null && contents.ContainsKey("reviewServerAddress"))
                        {
                            return (string)contents["reviewServerAddress"];
                        }
                        return null;
                    }).Acquire(false).content;
            }
        }
    }
}
