using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Interface to an action
	/// </summary>
	public interface IAction
	{
		/// <summary>
		/// Name of the action
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Determines if action can be executed
		/// </summary>
		bool IsEnabled { get; }

		/// <summary>
		/// Execute the action
		/// </summary>
		void PerformAction();

		/// <summary>
		/// Determines if this action is a seperator
		/// </summary>
		bool IsSeparator { get; }

		/// <summary>
		/// Determines if this action is a menu entry
		/// </summary>
		bool HasAction { get; }

		/// <summary>
		/// List of child actions
		/// </summary>
		IEnumerable<IAction> ChildActions { get; }
	}

}
