namespace MelnoTec.Common
{
	/// <summary>
	/// Erlaubt einfachen Zugriff auf die Instanz der Singleton-Klasse. Die
	/// Klasse wird eingerichtet, sobald ihre statische Eigenschaft
	/// <see cref="Singleton{T, U}.Instance"/> zugriffen wird.
	/// </summary>
	/// <typeparam name="T">
	/// Typ des Interface der Singleton-Klasse.
	/// Der Typ gleicht dem Typ von <tt>U</tt>.
	/// </typeparam>
	public class Singleton<T> : Singleton<T, T>
		where T : class, new()
	{
		#region ===== Construction =====

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public Singleton()
		{
		}

		#endregion
	}
}
