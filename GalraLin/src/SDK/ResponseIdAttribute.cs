using System;

namespace GalraLin.SDK {

	/**
	@summary Assign the Key of a Dictionary that the method returns.
	*/
	public class ResponseIdAttribute : Attribute {
		/// <summary>
		/// The id is the dictionary key that the marked member's result is returned under.
		/// </summary>
		public ResponseIdAttribute(string id) {
			this.id = id;
		}

		public string id {
			get;
			set;
		}
	}

}
