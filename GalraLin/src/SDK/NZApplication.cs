/*
 * Exposes static entry points that pass app start, resume, pause and configuration changes on to
 * the shared NZCore instance and its configuration.
 */
using System;
using System.Collections.Generic;

using GalraLin.SDK;
using GalraLin.Internal;
using GalraLin.Common;

namespace GalraLin.SDK
{
    public sealed class NZApplication
    {
        private static bool initialized
        {
            get;

            set;
        }

        public static String sdkVersion
        {
            get
            {
                return NZUnity.sdkVersion;
            }
        }

        public static NZConfiguration configuration
        {
            get
            {
                return NZCore.instance.configuration;
            }
        }

        [ResponseId("isAuthorized")]
        public static void Start(Action<NZResult, bool> callback)
        {
            // The callback gets the core's result and flag unchanged and is called without a null
            // check, so a caller must pass one. The notice count is read only after a successful
            // result.
            NZCore.instance.Start(
                (result, isAuthorized) =>
                {
                    if (result.isSuccess && NZInfodesk.currentInfodesk.notices.Count > 0)
                    {
                        callback(result, isAuthorized);
                    }
                    else
                        callback(result, isAuthorized);
                }
            );
        }

        public static void Resume(Action<NZResult> callback)
        {
            NZCore.instance.Resume(callback);
        }

        public static void Pause()
        {
            // Don't close session in unity editor
            if (NZPlatform.isEditor)
                return;

            NZCore.instance.CloseSession(false);
        }

        public static void SetConfiguration(Dictionary<String, object> configuration)
        {
            NZDebug.Verbose("SetConfiguration");
            NZDebug.Verbose(NZJson.ObjectToJson(configuration));

            // Keys are copied over one at a time without recomputing the derived server URLs, so
            // changing serverZone or serverType here leaves infodeskUrl, sessionUrl and openApiUrl
            // as they were.
            NZCore.instance.configuration.Override(configuration);
        }
    }
}
