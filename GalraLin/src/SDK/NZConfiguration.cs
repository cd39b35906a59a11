/*
 * Holds the app's SDK settings in a string-keyed dictionary. Server type and debug level are
 * stored as words and parsed back on every read. The three server endpoints are derived from
 * server zone and server type through fixed lookup tables. The constructor taking explicit values
 * and the one loading shared data both derive the endpoints, while the dictionary constructor and
 * Override copy values without recomputing them. Those two constructors also set the process-wide
 * NZDebug log level from the stored debug level. NZAccount reads serverZone, serverType and appId
 * from the shared instance to build its saved-login key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using GalraLin.Internal;
using GalraLin.Common;

namespace GalraLin.SDK
{
    [Serializable]
    public sealed class NZConfiguration : NZObject<String, object>
    {
        private static readonly String currentServerZone = "global";

        /// <summary>
        /// Dictionary keys. Override and the loaded shared data write to these same names, so a key
        /// spelled differently there is stored but never read by these properties.
        /// </summary>
        private static readonly String keyAppId = "appId";
        private static readonly String keyAppSecret = "appSecret";
        private static readonly String keyAppVersion = "appVersion";
        private static readonly String keyMarket = "market";
        private static readonly String keyDebugLevel = "debugLevel";
        private static readonly String keyServerType = "serverType";
        private static readonly String keyServerZone = "serverZone";
        private static readonly String keyUseGameFramework = "useGameFramework";

        private static readonly String keyInfodeskUrl = "infodeskUrl";
        private static readonly String keySessionUrl = "sessionUrl";
        private static readonly String keyOpenApiUrl = "openApiUrl";

        /// <summary>
        /// Zone, type and level words, compared without regard to case when mapping to URLs and
        /// enums. The type and level words are also what the constructors store.
        /// </summary>
        private static readonly String serverZoneKR = "kr";
        private static readonly String serverZoneGlobal = "global";

        private static readonly String serverTypeAlpha = "alpha";
        private static readonly String serverTypeBeta = "beta";
        private static readonly String serverTypeLive = "live";

        private static readonly String debugLevelVerbose = "verbose";
        private static readonly String debugLevelDebug = "debug";
        private static readonly String debugLevelError = "error";
        private static readonly String debugLevelNone = "none";

        /// <summary>
        /// Endpoint tables indexed by zone and server type, with one set each for KR and global. A
        /// zone other than these two has no entries, so its URLs come out null.
        /// </summary>
        private static readonly String infodeskUrlKRAlpha = "https://dev.gamesvc.example:11401/v2/app";
        private static readonly String sessionUrlKRAlpha = "ws://dev.gamesvc.example:11411/session";
        private static readonly String openApiUrlKRAlpha = "http://dev.gamesvc.example:11421/service";
        private static readonly String infodeskUrlKRBeta = "https://beta-infodesk-ap-northeast-1.gamesvc.example/v2/app";
        private static readonly String sessionUrlKRBeta = "wss://beta-session-ap-northeast-1.gamesvc.example/session";
        private static readonly String openApiUrlKRBeta = "https://beta-openapi.gamesvc.example/service";
        private static readonly String infodeskUrlKRLive = "https://live-infodesk-ap-northeast-1.gamesvc.example/v2/app";
        private static readonly String sessionUrlKRLive = "wss://live-session-ap-northeast-1.gamesvc.example/session";
        private static readonly String openApiUrlKRLive = "https://openapi.gamesvc.example/service";

        private static readonly String infodeskUrlGlobalAlpha = "https://dev.gamesvc.example:11401/v2/app";
        private static readonly String sessionUrlGlobalAlpha = "ws://dev.gamesvc.example:11411/session";
        private static readonly String openApiUrlGlobalAlpha = "http://dev.gamesvc.example:11421/service";
        private static readonly String infodeskUrlGlobalBeta = "https://beta-infodesk-us-west-1.gamesvc.example/v2/app";
        private static readonly String sessionUrlGlobalBeta = "wss://beta-session-us-west-1.gamesvc.example/session";
        private static readonly String openApiUrlGlobalBeta = "https://beta-openapi-us-west-1.gamesvc.example/service";
        private static readonly String infodeskUrlGlobalLive = "https://live-infodesk-us-west-1.gamesvc.example/v2/app";
        private static readonly String sessionUrlGlobalLive = "wss://live-session-us-west-1.gamesvc.example/session";
        private static readonly String openApiUrlGlobalLive = "https://live-openapi-us-west-1.gamesvc.example/service";

        public enum NZDebugLevel
        {
            Verbose,
            Debug,
            Error,
            None,
        }

        public enum NZServerType
        {
            Alpha,
            Beta,
            Live,
        }

        /// <summary>
        /// Stores every argument, turning the enums into their words, then derives the three URLs
        /// from the zone and type. The log level is set last by reading debugLevel back, so it goes
        /// through the same parse as later reads; for example, Error is stored as "error" and
        /// parsed back to Error.
        /// </summary>
        internal NZConfiguration(String serverZone, NZServerType serverType, String appId, String appSecret, String appVersion, String market, NZDebugLevel debugLevel)
            : base()
        {
            this[keyAppId] = appId;
            this[keyAppSecret] = appSecret;
            this[keyAppVersion] = appVersion;
            this[keyMarket] = market;
            this[keyDebugLevel] = GetDebugLevelString(debugLevel);
            this[keyServerZone] = serverZone;
            this[keyServerType] = GetServerTypeString(serverType);

            this[keyInfodeskUrl] = InfodeskUrl(serverZone, serverType);
            this[keySessionUrl] = SessionUrl(serverZone, serverType);
            this[keyOpenApiUrl] = OpenApiUrl(serverZone, serverType);

            NZDebug.logLevel = this.debugLevel;
        }

        /// <summary>
        /// Replaces the dictionary with the "configuration" entry of the platform's shared JSON,
        /// then overwrites that entry's URLs from its own zone and type. The replacement must come
        /// first, because serverZone and serverType read the new dictionary. Any exception, such as
        /// a missing entry or one that is not a dictionary, is logged. Construction then ends with
        /// whatever was set before the throw, and the log level stays Verbose if the failure came
        /// before the last step.
        /// </summary>
        internal NZConfiguration()
            : base()
        {
            // Reset default debug level
            NZDebug.logLevel = NZDebugLevel.Verbose;
            NZDebug.Verbose("NZConfiguration::ctor()");

            try
            {
                String sdkConfig = NZPlatform.SharedData;
                NZDebug.Verbose(sdkConfig);

                Dictionary<String, object> sharedData = NZJson.JsonToObject<Dictionary<String, object>>(sdkConfig);
                NZDebug.Verbose(sharedData["configuration"].GetType().FullName);
                this._dictionary = (Dictionary<String, object>)sharedData["configuration"];

                // Overwrite infodesk url
                this[keyInfodeskUrl] = InfodeskUrl(serverZone, serverType);
                this[keySessionUrl] = SessionUrl(serverZone, serverType);
                this[keyOpenApiUrl] = OpenApiUrl(serverZone, serverType);

                // Parsed without regard to case, as the other constructor does.
                NZDebug.logLevel = this.debugLevel;
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }
        }

        /// <summary>
        /// Wraps the given dictionary as it is. URLs are not derived and the log level is left
        /// unchanged, so the dictionary must already hold everything that callers read.
        /// </summary>
        internal NZConfiguration(Dictionary<String, object> dic)
            : base(dic)
        {
        }

        public String appId
        {
            get { return this.GetValueOrDefault<String, String>(keyAppId, null); }
        }

        public String appSecret
        {
            get { return this.GetValueOrDefault<String, String>(keyAppSecret, null); }
        }

        public String appVersion
        {
            get { return this.GetValueOrDefault<String, String>(keyAppVersion, null); }
        }

        /// <summary>
        /// Returns the stored market with its first letter lowercased, for example "GooglePlay"
        /// becomes "googlePlay". A missing or empty market is returned as it is.
        /// </summary>
        public String market
        {
            get
            {
                String market = this.GetValueOrDefault<String, String>(keyMarket, null);
                return String.IsNullOrEmpty(market) ? market : market.Substring(0, 1).ToLower() + market.Substring(1);
            }
        }

        /// <summary>
        /// Parsed on each read. Any word outside the four known ones yields None, so a misspelt
        /// level gives None once a constructor applies it.
        /// </summary>
        public NZDebugLevel debugLevel
        {
            get
            {
                String value = this.GetValueOrDefault<String, String>(keyDebugLevel, null);
                return GetDebugLevelFromString(value);
            }
        }

        /// <summary>
        /// Parsed on each read; an unknown word falls back to Live. NZAccount uses this value in
        /// its saved-login key, so changing it switches which saved login is found.
        /// </summary>
        public NZServerType serverType
        {
            get
            {
                String value = this.GetValueOrDefault<String, String>(keyServerType, null);
                return GetServerTypeFromString(value);
            }
        }

        public Boolean useGameFramework
        {
            get
            {
                return this.GetValueOrDefault<String, Boolean>(keyUseGameFramework, false);
            }
        }

        /// <summary>
        /// Raw stored zone, not normalized. "KR" and "kr" therefore select the same URLs here but
        /// give different NZAccount saved-login keys.
        /// </summary>
        internal String serverZone
        {
            get
            {
                return this.GetValueOrDefault<String, String>(keyServerZone, null);
            }
        }

        internal String infodeskUrl
        {
            get { return this.GetValueOrDefault<String, String>(keyInfodeskUrl, null); }
        }

        internal String sessionUrl
        {
            get { return this.GetValueOrDefault<String, String>(keySessionUrl, null); }
        }

        internal String openApiUrl
        {
            get { return this.GetValueOrDefault<String, String>(keyOpenApiUrl, null); }
        }

        /// <summary>
        /// The zone is matched against kr and global ignoring case, and the type picks one of three
        /// entries. Any other zone returns null, as does a type outside the enum. SessionUrl and
        /// OpenApiUrl use the same table shape, so a new zone must be added to all three methods.
        /// </summary>
        private String InfodeskUrl(String serverZone, NZServerType serverType)
        {
            if (serverZone.Equals(serverZoneKR, StringComparison.OrdinalIgnoreCase))
            {
                if (serverType == NZServerType.Live)
                    return infodeskUrlKRLive;
                else if (serverType == NZServerType.Beta)
                    return infodeskUrlKRBeta;
                else if (serverType == NZServerType.Alpha)
                    return infodeskUrlKRAlpha;
            }
            else if (serverZone.Equals(serverZoneGlobal, StringComparison.OrdinalIgnoreCase))
            {
                if (serverType == NZServerType.Live)
                    return infodeskUrlGlobalLive;
                else if (serverType == NZServerType.Beta)
                    return infodeskUrlGlobalBeta;
                else if (serverType == NZServerType.Alpha)
                    return infodeskUrlGlobalAlpha;
            }
            return null;
        }

        private String SessionUrl(String serverZone, NZServerType serverType)
        {
            if (serverZone.Equals(serverZoneKR, StringComparison.OrdinalIgnoreCase))
            {
                if (serverType == NZServerType.Live)
                    return sessionUrlKRLive;
                else if (serverType == NZServerType.Beta)
                    return sessionUrlKRBeta;
                else if (serverType == NZServerType.Alpha)
                    return sessionUrlKRAlpha;
            }
            else if (serverZone.Equals(serverZoneGlobal, StringComparison.OrdinalIgnoreCase))
            {
                if (serverType == NZServerType.Live)
                    return sessionUrlGlobalLive;
                else if (serverType == NZServerType.Beta)
                    return sessionUrlGlobalBeta;
                else if (serverType == NZServerType.Alpha)
                    return sessionUrlGlobalAlpha;
            }
            return null;
        }

        private String OpenApiUrl(String serverZone, NZServerType serverType)
        {
            if (serverZone.Equals(serverZoneKR, StringComparison.OrdinalIgnoreCase))
            {
                if (serverType == NZServerType.Live)
                    return openApiUrlKRLive;
                else if (serverType == NZServerType.Beta)
                    return openApiUrlKRBeta;
                else if (serverType == NZServerType.Alpha)
                    return openApiUrlKRAlpha;
            }
            else if (serverZone.Equals(serverZoneGlobal, StringComparison.OrdinalIgnoreCase))
            {
                if (serverType == NZServerType.Live)
                    return openApiUrlGlobalLive;
                else if (serverType == NZServerType.Beta)
                    return openApiUrlGlobalBeta;
                else if (serverType == NZServerType.Alpha)
                    return openApiUrlGlobalAlpha;
            }
            return null;
        }

        /// <summary>
        /// Server type and debug level are shown as normalized words from their parsed values, so a
        /// stored "BETA" appears as "beta" and an unknown type as "live". Market appears with its
        /// first letter lowercased, and the URLs and useGameFramework are left out.
        /// </summary>
        public override String ToString()
        {
            return "{" +
                String.Format("\"serverZone\":\"{0}\",\"serverType\":\"{1}\",\"appId\":\"{2}\",\"appSecret\":\"{3}\",\"appVersion\":\"{4}\",\"market\":\"{5}\",\"debugLevel\":\"{6}\"", serverZone, GetServerTypeString(serverType), appId, appSecret, appVersion, market, GetDebugLevelString(debugLevel))
                + "}";
        }

        /// <summary>
        /// Adds or replaces each entry as given, with no type or value checks. Derived URLs and the
        /// log level are not recomputed. For example, overriding serverType to "alpha" changes
        /// serverType and NZAccount's storage key but leaves the three URLs pointing at the old
        /// server.
        /// </summary>
        internal void Override(Dictionary<String, object> config)
        {
            foreach (var n in config)
            {
                this[n.Key] = n.Value;
            }
        }

        /// <summary>
        /// Values outside the enum fall back to the live word, matching the Live fallback of the
        /// parser below.
        /// </summary>
        private static String GetServerTypeString(NZServerType serverType)
        {
            if (serverType == NZServerType.Live)
                return serverTypeLive;
            else if (serverType == NZServerType.Beta)
                return serverTypeBeta;
            else if (serverType == NZServerType.Alpha)
                return serverTypeAlpha;
            else
                return serverTypeLive;
        }

        private static NZServerType GetServerTypeFromString(String serverTypeStr)
        {
            if (serverTypeStr.Equals(serverTypeLive, StringComparison.OrdinalIgnoreCase))
                return NZServerType.Live;
            else if (serverTypeStr.Equals(serverTypeBeta, StringComparison.OrdinalIgnoreCase))
                return NZServerType.Beta;
            else if (serverTypeStr.Equals(serverTypeAlpha, StringComparison.OrdinalIgnoreCase))
                return NZServerType.Alpha;
            else
                return NZServerType.Live;
        }

        private static String GetDebugLevelString(NZDebugLevel debugLevel)
        {
            if (debugLevel == NZDebugLevel.Verbose)
                return debugLevelVerbose;
            else if (debugLevel == NZDebugLevel.Debug)
                return debugLevelDebug;
            else if (debugLevel == NZDebugLevel.Error)
                return debugLevelError;
            else if (debugLevel == NZDebugLevel.None)
                return debugLevelNone;
            else
                return serverTypeLive;
        }

        private static NZDebugLevel GetDebugLevelFromString(String debugLevelStr)
        {
            if (debugLevelStr.Equals(debugLevelVerbose, StringComparison.OrdinalIgnoreCase))
                return NZDebugLevel.Verbose;
            else if (debugLevelStr.Equals(debugLevelDebug, StringComparison.OrdinalIgnoreCase))
                return NZDebugLevel.Debug;
            else if (debugLevelStr.Equals(debugLevelError, StringComparison.OrdinalIgnoreCase))
                return NZDebugLevel.Error;
            else if (debugLevelStr.Equals(debugLevelNone, StringComparison.OrdinalIgnoreCase))
                return NZDebugLevel.None;
            else
                return NZDebugLevel.None;
        }
    }
}
