/*
 * Mutable record of one phone number with a VSCType, a preferred flag and a fax flag. Both flags
 * start false, and the number is not validated.
 */
using System;

namespace MelnoTec.ERP.Util.vCard {
	public class PhoneNumber {
		private string	number;
		private VSCType	type;
		private bool	isPreferred;
		private bool	isFax;

		public PhoneNumber() { }

		public string Number {
			get { return number; }
			set { number=value; }
		}

		public VSCType Type {
			get { return type; }
			set { type=value; }
		}

		public bool IsPreferred {
			get { return isPreferred; }
			set { isPreferred=value; }
		}

		public bool IsFax {
			get { return isFax; }
			set { isFax=value; }
		}
	}
}
