using System;
using System.Collections.Generic;

namespace MelnoTec.ERP.Util.vCard {
	public class VCard {
		private string	displayName,
						surname,
						forename,
						title,
						organisation,
						position,
						note,
						url;
		/// <summary>
		/// Null means no birthday is known, distinct from any real date.
		/// </summary>
		private DateTime? birthday;

		/// <summary>
		/// The lists are created once and exposed without setters, so callers add to them in place
		/// and they are never null.
		/// </summary>
		private readonly List<PhoneNumber>	telephone = new List<PhoneNumber>();
		private readonly List<MailAdress>	mails = new List<MailAdress>();
		private readonly List<Adress>		adresses = new List<Adress>();

		public VCard() {}

		public string DisplayName {
			get { return displayName; }
			set { displayName=value; }
		}
		public string Surname {
			get { return surname; }
			set { surname=value; }
		}
		public string Forename {
			get { return forename; }
			set { forename=value; }
		}
		public string Title {
			get { return title; }
			set { title=value; }
		}
		public string Organisation {
			get { return organisation; }
			set { organisation=value; }
		}
		public string Position {
			get { return position; }
			set { position=value; }
		}
		public string Note {
			get { return note; }
			set { note=value; }
		}
		public string Url {
			get { return url; }
			set { url=value; }
		}
		public DateTime? Birthday {
			get { return birthday; }
			set { birthday=value; }
		}
		/// <summary>
		/// Returns the live list; changes through it alter this card.
		/// </summary>
		public List<PhoneNumber> Telephone {
			get { return telephone; }
		}
		public List<MailAdress> Mails {
			get { return mails; }
		}
		public List<Adress> Adresses {
			get { return adresses; }
		}
	}
}
