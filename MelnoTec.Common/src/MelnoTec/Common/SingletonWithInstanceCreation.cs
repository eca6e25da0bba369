using System;
using System.Diagnostics.CodeAnalysis;

namespace MelnoTec.Common
{
	/// <summary>
	/// Erlaubt einfachen Zugriff auf die Instanz der Singleton-Klasse. Die
	/// Klasse wird mit dem Aufruf von <tt>NewInstance</tt> instanziiert, um
	/// die Singleton-Instanzierung manuell kontrollieren zu können.
	/// </summary>
	/// <typeparam name="T">Typ des Interface der Singleton-Klasse.</typeparam>
	/// <typeparam name="U">Typ der Singleton-Klasse.</typeparam>
	public class SingletonWithInstanceCreation<T, U> : Singleton<T, U>
		where U : class, T, new()
	{
		#region ===== Construction =====

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public SingletonWithInstanceCreation()
		{
		}

		#endregion

		#region ===== Properties and Methods =====

		/// <summary>
		/// Erzeugt eine neue Instanz der Singleton Klasse (<tt>U</tt>).
		/// </summary>
		/// <returns>
		/// Neue Instanz der Singleton Klasse (<tt>U</tt>).
		/// </returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Extern")]
		public static T NewInstance()
		{
			// Bypasses the shared instance: every call builds a separate U with the current
			// CreationParams, so a later Instance access will not return this object.
			return (T)Activator.CreateInstance(typeof(U), CreationParams);
		}

		#endregion
	}
}
