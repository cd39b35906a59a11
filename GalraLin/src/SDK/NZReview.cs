/*
 * Picks the review server address for the running app. The getter maps the configured market,
 * compared case-insensitively, to appStore or googlePlay. The helper reads review settings from
 * the current infodesk's app options, preferring a market-specific key and falling back to a
 * generic one. Other markets get null.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;
using GalraLin.Internal;

namespace GalraLin.SDK {
    public sealed class NZReview {
        [ResponseId("reviewServerAddress")]
        public static string reviewServerAddress {
            get {
                NZConfiguration configuration = NZCore.instance.configuration;

                if (string.Compare(configuration.market, "appStore", true) == 0) {
                    return GetReviewServerAddress("appStore");
                } else if (string.Compare(configuration.market, "googlePlay", true) == 0) {
                    return GetReviewServerAddress("googlePlay");
                } else {
                    return null;
                }
            }
        }

        private static string GetReviewServerAddress(string market) {
            NZConfiguration configuration = NZCore.instance.configuration;
            NZInfodesk infodesk = NZInfodesk.currentInfodesk;
            string reviewApp = infodesk.appOption.GetValueOrDefault<string, string>("reviewAppVer_" + market, null);

            if (string.IsNullOrEmpty(reviewApp)) {
                reviewApp = infodesk.appOption.GetValueOrDefault<string, string>("reviewAppVer", null);
            }
            // The address is returned only when the review version is not newer than this app's
            // version, for example review 1.2.0 against app 1.3. new Version throws on a string it
            // cannot parse.
            if (!string.IsNullOrEmpty(reviewApp) && new Version(reviewApp) <= new Version(configuration.appVersion)){
                if (infodesk.appOption.ContainsKey("reviewServerAddr_" + market)){
                    return (string)infodesk.appOption["reviewServerAddr_" + market];
                }else if (infodesk.appOption.ContainsKey("reviewServerAddr")) {
                    return (string)infodesk.appOption["reviewServerAddr"];
                }else {
                    return null;
                }
            }else {
                return null;
            }
        }
    }
}
