/*
 * Represents a failed initialize request. The server's InitializeResult is kept as an
 * InitializeResultType, and Message is replaced with localized text chosen from that type.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection.ServerV2;
using System;

namespace MelnoTec.ERP.Connection
{
	public class ERPRESTInitException : ERPException
	{
		private InitializeResultType m_type;

		internal ERPRESTInitException(InitializeResult res, int code, string message, Exception innerException = null)
			: base(RequestResultType.InitializeError, code, message, innerException)
		{
			// The numeric result is cast straight to the enum, so a value that no member defines
			// falls through to the default message branch.
			m_type = (InitializeResultType)res.Result;
		}

		/// <summary>
		/// The message argument given to the constructor reaches the base class, but this property
		/// never reads it. Unknown types format the enum name with "g" together with the code
		/// stored by the base class.
		/// </summary>
		public override string Message => m_type switch
		{
			InitializeResultType.AlreadyInitialized => tr._("Es existiert bereits eine Verbindung."), 
			InitializeResultType.InvalidClientVersion => tr._("Nicht unterstützte ERP-Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Client, um sich mit diesem ERP-Server oder Cloudkonto zu verbinden. Sie können MelveVo weiterhin verwenden."), 
			InitializeResultType.PermissionDenied => tr._("Zugriff verweigert."), 
			InitializeResultType.InvalidAPIKey => tr._("Der verwendete API-Schlüssel wird nicht vom Server akzeptiert."), 
			InitializeResultType.InvalidAPIKeyChallenge => tr._("API-Schlüsselidentifikation war nicht eindeutig."), 
			_ => tr._("Operation fehlgeschlagen ({0}/{1})!", m_type.ToString("g"), m_code), 
		};
	}
}
