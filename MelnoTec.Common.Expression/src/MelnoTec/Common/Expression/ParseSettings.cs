using System.Text;

namespace MelnoTec.Common.Expression {
	// a settings class where you can define all sorts of settings that go into the parse function
	// that way its easy to set additional settings without having to rewrite a lot of code
	public class ParseSettings {

		// will determine what encoding is used to read from a file
		private Encoding encoding = Encoding.Default;
		// can get and set the file encoding, if you dont already give it one there is a default anyway
		public Encoding FileEncoding {
			get => encoding;
			set {
				// Null resets to the platform default encoding, so the getter never returns null.
				if (value != null)
					encoding = value;
				else
					encoding = Encoding.Default;
			}
		}
	}
}
