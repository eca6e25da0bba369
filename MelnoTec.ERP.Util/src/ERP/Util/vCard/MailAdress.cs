/*
 * Mutable record of one mail address with its VSCType and a preferred flag, each stored as given.
 */
using System;

namespace MelnoTec.ERP.Util.vCard {
	public class MailAdress {
		private string	adress;
		private VSCType	type;
		private bool	isPreferred;

		public MailAdress() { }

		public string Adress {
			get { return adress; }
			set { adress=value; }
		}

		public VSCType Type {
			get { return type; }
			set { type=value; }
		}

		public bool IsPreferred {
			get { return isPreferred; }
			set { isPreferred=value; }
		}
	}
}
