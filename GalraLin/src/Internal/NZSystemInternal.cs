/*
 * Gathers device and locale facts once, when the single shared instance is built, and serves them
 * through read-only properties. The device ID is the configured custom key when that option is on;
 * otherwise it is the first network interface with a non-empty hardware address, and failing that
 * a fixed fallback string. The country and language codes both come from the Windows user-default
 * LCID, and "zz" marks an unknown value.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;
using WebSocketSharp;
using GalraLin.Common;

namespace GalraLin.Internal
{
    /// <summary>
    /// 내부용 SDK Control Panel입니다.
    /// </summary>
    public sealed class NZSystemInternal
    {
        #region Private static variables
        /// <summary>
        /// Set on the first read of instance or by CreateInstance. The constructor does every
        /// lookup, so the values stay fixed for the rest of the run.
        /// </summary>
        private static NZSystemInternal _instance = null;
        #endregion

        #region Private variables
        private string _deviceId;
        private string _countryCode;
        private string _languageCode;
        private string _deviceModel;
        private string _os;
        private string _osVersion;
        private string _serialNo;
        private string _telecom;
        private string _bundleId;
        #endregion

        #region Method
        /// <summary>
        /// Returns the user-default locale id used by both GetCountryCode and GetLanguageCode. Only
        /// GetCountryCode checks NZPlatform.isWindows first, so on other platforms the language
        /// lookup relies on the constructor's catch.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetLocaleInfoEx([MarshalAs(UnmanagedType.LPWStr)] string lpLocaleName, long LCType, StringBuilder lpLCData, int cchData);
        #endregion

        #region Constructors and Finalizer/Destructor
        internal NZSystemInternal()
        {
            _deviceId = GetDeviceID();
            _countryCode = GetCountryCode();
            _deviceModel = GetDeviceModel();
            _os = GetOS();
            _osVersion = GetOSVersion();
            _serialNo = GetSerialNo();
            _telecom = GetTelecom();

            _bundleId = "BUNDLE_ID";

            // Kept in its own try because both the Win32 call and the CultureInfo constructor can
            // throw, for example on a non-Windows platform or for an id CultureInfo does not
            // accept. The result is then "zz".
            try
            {
                _languageCode = GetLanguageCode();
            }
            catch
            {
                _languageCode = "zz";
            }
        }
        #endregion

        #region Public/Internal static properties
        public static NZSystemInternal instance
        {
            get
            {
                // The first read builds the object and runs all lookups; later reads return that
                // same object.
                if (_instance == null)
                    _instance = new NZSystemInternal();
                return _instance;
            }
        }
        #endregion

        #region Public static method
        /// <summary>
        /// [API] 인스턴스를 생성합니다.<br/>
        /// instance 프로퍼티 대신 사용할 수 있습니다.
        /// </summary>
        public static void CreateInstance()
        {
            // Does nothing once an instance exists, so calling it after instance has been read
            // keeps the values already gathered.
            if (_instance == null)
                _instance = new NZSystemInternal();
        }
        #endregion

        #region Private method
        private string GetDeviceID()
        {
            // An exception from the configuration or the interface listing is logged, and control
            // falls through to the fallback return.
            try
            {
                // BroaderCast용 Debug Key를 사용할 경우의 처리
                if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
                    return NZEditorSDKConfiguration.instance.deviceKey;

                // Interfaces are tried in the order the framework lists them. One whose
                // PhysicalAddress prints as an empty string is skipped, and the first non-empty
                // one becomes the ID.
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (!string.IsNullOrEmpty(ni.GetPhysicalAddress().ToString()))
                        return ni.GetPhysicalAddress().ToString();
                }
            }
            catch (Exception e)
            {
                NZDebug.Exception(e);
            }

            // 실패 시 가지고 와지지 않은 경우
            return "FALLBACK_ID";
        }

        private int GetLcidWindows()
        {
            return GetUserDefaultLCID();
        }

        private string GetCountryCode()
        {
            if (!NZPlatform.isWindows)
                return "zz";

            // Each listed LCID maps to a two-letter code, and two ids share each of the sg and hk
            // branches. Any other value reaches default and returns "zz".
            switch (GetLcidWindows())
            {
                case 1033:  // English (United States)
                    return "us";
                case 1042:  // Korean
                    return "kr";
                case 2052:  // Chinese (Simplified, PRC)  
                    return "cn";
                case 4100:
                case 18441: // Singapore
                    return "sg";
                case 1036:  // French (France)
                    return "fr";
                case 4105:  // English (Canada)
                    return "ca";
                case 2057:  // English (United Kingdom)
                    return "uk";
                case 1041:  // Japanese
                    return "jp";
                case 3076:
                case 15369: // Hong Kong S.A.R.
                    return "hk";
                case 3081:  // English (Australia)
                    return "au";
                case 1049:  // Russian (Russia)
                    return "ru";
                case 1054:  //Thai (Thailand)
                    return "th";
                default:
                    return "zz";

            }
        }

        /// <summary>
        /// For example, an LCID of 1042 builds the Korean culture, whose TwoLetterISOLanguageName
        /// is "ko". Exceptions thrown here are caught by the constructor.
        /// </summary>
        private string GetLanguageCode()
        {
            int lcidWindows = GetUserDefaultLCID();
            CultureInfo culture = new CultureInfo(lcidWindows);
            return culture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Reports the same VersionString as GetOSVersion, so deviceModel and osVersion hold equal
        /// text.
        /// </summary>
        private string GetDeviceModel()
        {
            return Environment.OSVersion.VersionString;
        }

        private string GetOS()
        {
            return "android";
        }

        private string GetOSVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        private string GetSerialNo()
        {
            return "windows";
        }

        private string GetTelecom()
        {
            return "unknown";
        }
        #endregion

        #region Public restricted readonly properties
        public string deviceId
        {
            get { return _deviceId; }
        }

        public string countryCode
        {
            get { return _countryCode; }
        }

        public string languageCode
        {
            get { return _languageCode; }
        }

        public string deviceModel
        {
            get { return _deviceModel; }
        }

        public string os
        {
            get { return _os; }
        }

        public string osVersion
        {
            get { return _osVersion; }
        }

        /// <summary>
        /// 네트워크 연결 상태를 돌려줍니다. 이 플랫폼에서는 항상 "wifi"를 반환합니다.
        /// </summary>
        /// <value>The type of the network.</value>
        public string networkType
        {
            get
            {
                try
                {
                    return "wifi";
                }
                catch (Exception e)
                {
                    NZDebug.Exception(e);
                    return "wifi";
                }
            }
        }

        public string serialNo
        {
            get { return _serialNo; }
        }

        public string telecom
        {
            get { return _telecom; }
        }

        public string bundleId
        {
            get { return _bundleId; }
        }
        #endregion

        #region Internal restricted readonly properties
        internal bool isNetworkConnected
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
