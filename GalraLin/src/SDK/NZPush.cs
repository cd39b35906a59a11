/*
 * Keeps push option switches in a static in-memory map. EnablePush stores a flag per option name,
 * and IsEnablePush reads it back, reporting Success each time; neither sends a request.
 */
using System;
using System.Collections.Generic;

using GalraLin.Common;

namespace GalraLin.SDK {
    public class NZPush {
        private static Dictionary<string, bool> states = new Dictionary<string, bool>();

        [ResponseId("enable")]
        public static void IsEnablePush(string pushOption, Action<NZResult, bool> callback) {
            // An option that was never set reads as disabled.
            if (!states.ContainsKey(pushOption)) {
				callback.Invoke(new NZResult(NZResult.NZResultCode.Success), false);
            } else {
				callback.Invoke(new NZResult(NZResult.NZResultCode.Success), states[pushOption]);
            }
        }

        public static void EnablePush(string pushOption, bool enable, Action<NZResult> callback) {
            states[pushOption] = enable;
			
            if (callback != null) {
                callback.Invoke(new NZResult(NZResult.NZResultCode.Success));	
            }
        }
    }
}
