/*
 * Read-only view over an item dictionary. Each property reads one key from the backing NZObject
 * with a fixed fallback, so a missing key gives null, zero or Expired rather than an error.
 */
using System.Collections.Generic;

using GalraLin.Common;

namespace GalraLin.SDK {
	public sealed class NZItem : NZObject<string, object> {
		public enum NZItemState {
			Unconfirmed,
			Confirmed,
			Expired,

			/// <summary>
			/// Registered and Sent are aliases of Unconfirmed (value 0), so state can never tell
			/// them apart from Unconfirmed.
			/// </summary>
			Registered = NZItemState.Unconfirmed,
			Sent = NZItemState.Unconfirmed
		}

		private static readonly string keyItemId = "itemId";
		private static readonly string keyItemCode = "itemCode";
		private static readonly string keyQuantity = "quantity";
		private static readonly string keyExpiryTime = "expiredTime";
		private static readonly string keyValidateTime = "validityTime";
		private static readonly string keyState = "state";
		
		internal NZItem(Dictionary<string, object> dic) : base(dic) {}

		public string itemId {
			get { return this.GetValueOrDefault<string, string>(keyItemId, null); }
		}

		public string itemCode {
			get { return this.GetValueOrDefault<string, string>(keyItemCode, null); }
		}
		
		public int quantity {
			get { return this.GetValueOrDefault(keyQuantity, 0); }
		}
		
		public long validateTime {
			get { return this.GetValueOrDefault(keyValidateTime, (long)0); }
		}
		
		public long expiryTime {
			get { return this.GetValueOrDefault(keyExpiryTime, (long)0); }
		}
		
		public NZItemState state {
			// A missing state key reads as Expired, not Unconfirmed.
			get { return this.GetValueOrDefault(keyState, NZItemState.Expired); }
		}
	}
}
