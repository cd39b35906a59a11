/*
 * Performs a device login over HTTP, posting app credentials as headers and app, SDK, OS, market
 * and device details as the body to the open API. On success it hands the caller the device id and
 * the access token parsed from the JSON response; on failure it passes false with two nulls.
 */
using System;
using System.Collections.Generic;
using GalraLin.Internal;
using GalraLin.Common;

namespace GalraLin.SDK
{
    public sealed class NZDeviceAuth
    {
        public static void Login(Action<bool, string, string> callback)
        {
            DeviceLoginViaHTTP(callback);
        }

        static void DeviceLoginViaHTTP(Action<bool, string, string> callback)
        {
            NZDebug.Verbose("DeviceLoginViaHTTP : " + NZSystemInternal.instance.deviceId);

            string requestUrl = NZCore.instance.configuration.openApiUrl + "/createValrinorDevice3Token";

            Dictionary<string, string> header = new Dictionary<string, string>();
            header["appId"] = NZCore.instance.configuration.appId;
            header["appSecret"] = NZCore.instance.configuration.appSecret;

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("appVer", NZCore.instance.configuration.appVersion);
            param.Add("sdkVer", NZUnity.sdkVersion);
            param.Add("os", NZSystemInternal.instance.os);
            param.Add("market", NZCore.instance.configuration.market);
            param.Add("deviceId", NZSystemInternal.instance.deviceId);
            param.Add("serialNo", NZSystemInternal.instance.serialNo);
            NZDebug.Verbose(NZJson.ObjectToJson(param));

            // The callback is optional; both branches check it for null before calling.
            NZWWW.Request(requestUrl, NZWWW.NZHttpMethod.Post, header, param, (bool res, string text) =>
            {
                if (res)
                {
                    NZDebug.Debug("NZDeviceAuth::DeviceLoginViaHTTP Success. text : " + text);

                    var dict = NZJson.JsonToObject<Dictionary<string, object>>(text);
                    // A response without an accessToken key, or with a value that is not a string,
                    // throws here before the callback runs.
                    string accessToken = (string)dict["accessToken"];

                    // The device id returned is the local one read when the response arrives, not
                    // a value taken from the server response.
                    if (callback != null) callback(true, NZSystemInternal.instance.deviceId, accessToken);
                }
                else
                {
                    NZDebug.Error("NZDeviceAuth::DeviceLoginViaHTTP Fail. error : " + text);

                    if (callback != null) callback(false, null, null);
                }
            });
        }
    }
}
