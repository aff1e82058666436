/*
 * Defines the selection exceptions. SelectionException is the common base, so one catch covers
 * every case. The subclasses carry no data and differ only by type. SelectUsfmSelection throws
 * SelectionNotFoundException when no fragment matches the requested text.
 */
using System;

namespace Paratext.ScriptureEditor
{
	#region SelectionException
	/// <summary>
	/// Holds information about why the form perceives the selection from markup
	/// to be problematic, and holds related information in any of the concrete subclasses
	/// </summary>
	public class SelectionException : Exception
	{
		#region Public methods
		/// <summary>
		/// Initializes a new instance of the SelectionException class
		/// </summary>
		public SelectionException() : base()
		{}
		#endregion
	}
	#endregion

	#region SelectionComplexException
	/// <summary>
	/// Holds information about why the form perceives the selection from markup
	/// to be too complex for processing.
	/// </summary>
	public class SelectionComplexException : SelectionException
	{
		#region Public methods
		public SelectionComplexException() : base()
		{}
		#endregion
	}
	#endregion

	#region SelectionNotFoundException
	/// <summary>
	/// Holds information about why the form perceives the specified selection to not
	/// be found in the composite markup plus compare to source string.
	/// </summary>
	public class SelectionNotFoundException : SelectionException
	{
		#region Public methods
		/// <summary>
		/// Thrown when the requested text is not found near its position. Callers can tell it apart
		/// from other selection failures by its type.
		/// </summary>
		public SelectionNotFoundException() : base()
		{}
		#endregion
	}
	#endregion
}
