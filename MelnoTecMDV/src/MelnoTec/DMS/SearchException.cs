/*
 * Exception that carries an integer Code along with its message.
 */
using System;

namespace MelnoTec.DMS {
	internal class SearchException : Exception	{
		public int Code;
		
		public SearchException(int code, string message): base(message) { 
			Code = code;
		}
		
		public SearchException(int code) : base(string.Empty) {
			Code = code;
		}

		/// <summary>
		/// With no code given, Code is 0 and the message is empty.
		/// </summary>
		public SearchException() : base(string.Empty) {
			Code = 0;
		}
	}
}
