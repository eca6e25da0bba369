/*
 * Mutable holder for one postal address: a VSCType, a preferred flag and seven string parts. Every
 * property stores exactly what it is given, with no checks or formatting.
 */
using System;

namespace MelnoTec.ERP.Util.vCard {
	public class Adress {
		private VSCType type;
		private bool isPreferred;
		/// <summary>
		/// Each part starts as null until it is set, and nothing here fills, trims or checks it.
		/// </summary>
		private string postOfficeBox, extendedAdress, street, city, region, postalCode, country;

		public Adress() { }

		public VSCType Type {
			get { return type; }
			set { type=value; }
		}

		public bool IsPreferred {
			get { return isPreferred; }
			set { isPreferred=value; }
		}

		public string PostOfficeBox {
			get { return postOfficeBox; }
			set { postOfficeBox=value; }
		}

		public string ExtendedAdress {
			get { return extendedAdress; }
			set { extendedAdress=value; }
		}

		public string Street {
			get { return street; }
			set { street=value; }
		}

		public string City {
			get { return city; }
			set { city=value; }
		}

		public string Region {
			get { return region; }
			set { region=value; }
		}

		public string PostalCode {
			get { return postalCode; }
			set { postalCode=value; }
		}

		public string Country {
			get { return country; }
			set { country=value; }
		}
	}
}
