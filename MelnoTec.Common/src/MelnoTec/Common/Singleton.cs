using System;
using System.Diagnostics.CodeAnalysis;

namespace MelnoTec.Common
{
	/// <summary>
	/// Erlaubt einfachen Zugriff auf die Instanz der Singleton-Klasse. Die
	/// Klasse wird eingerichtet, sobald ihre statische Eigenschaft
	/// <see cref="Singleton{T, U}.Instance"/> zugriffen wird.
	/// </summary>
	/// <typeparam name="T">Typ des Interface der Singleton-Klasse.</typeparam>
	/// <typeparam name="U">Typ der Singleton-Klasse.</typeparam>
	public class Singleton<T, U> where U : class, T
	{
		#region ===== Fields =====

		/// <summary>
		/// Static fields of a generic type are separate per closed T/U pair, so each combination
		/// keeps its own instance, lock and arguments.
		/// </summary>
		private static object[] creationArgs;
		private static object instanceLock = new object();
		private static U instance = default(U);

		#endregion

		#region ===== Construction =====

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public Singleton()
		{
		}

		#endregion

		#region ===== Properties and Methods =====

		/// <summary>
		/// Parameter des Konstruktors, die beim Erzeugen der Instanz angegeben
		/// werden sollen.
		/// </summary>
		public static object[] CreationParams
		{
			// Read without the lock; setting this after the instance exists has no effect until
			// DisposeSingleton clears it.
			get { return creationArgs; }
			set { creationArgs = value; }
		}

		/// <summary>
		/// Instanz der Singleton Klasse (<tt>U</tt>).
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Extern")]
		public static T Instance
		{
			get
			{
				// The check and the creation share one lock, so concurrent first calls create only
				// one instance.
				lock (instanceLock)
				{
					// If we have no internal instance reference, then create one
					if (instance == null)
						instance = Activator.CreateInstance(typeof(U), CreationParams) as U;

					// With "as U", a created object that is not a U would leave instance null, and
					// the next access would try again.
					return instance;
				}
			}
		}

		/// <summary>
		/// Setzt die Instanzierung der Singleton-Klasse zurück. Sie wird ggf.
		/// freigegeben.
		/// </summary>
		public static void DisposeSingleton()
		{
			lock (instanceLock)
			{
				if (instance != null)
				{
					// The instance is cleared even if it is not IDisposable, so the next Instance
					// access creates a new one.
					if (instance is IDisposable)
						((IDisposable)instance).Dispose();
					instance = null;
				}
			}
		}

		#endregion
	}
}
