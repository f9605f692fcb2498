using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// Contains data for the BaseQuoteGridUC.AfterInsertColumn event.
	/// </summary>
	public class AfterInsertColumnArgs : EventArgs
	{
		#region Constructor

		/// <summary>
		/// Instantiates a BaseQuoteGridUC.AfterInsertColumn event data
		/// structure.
		/// </summary>
		/// <param name="colIndex">Column index where the col was inserted.</param>
		public AfterInsertColumnArgs(int colIndex)
		{
			Col = colIndex;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the grid column index to use for the operation (if applicable).
		/// </summary>
		public int Col { get; private set; }
		#endregion
	}

	#region Sort EventArgs, Delegates and Event declarations

	/// <summary>
	/// Data passed when a sort column is set.
	/// </summary>
	public class AfterSetSortColumnArgs : EventArgs
	{
		#region Constructor

		/// <summary>
		/// Initializes the data passed when a sort column is set.
		/// </summary>
		/// <param name="isQueuedSort">Denotes if the sort is from the Queue.</param>
		public AfterSetSortColumnArgs(bool isQueuedSort)
		{
			// True when the sort was started from the queue rather than applied directly.
			IsQueuedSort = isQueuedSort;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets if the sort was from the Queue.
		/// </summary>
		public bool IsQueuedSort { get; private set; }

		#endregion
	}

	/// <summary>
	/// Data for the BeforeSortColumnChange event.
	/// </summary>
	public class BeforeSortColumnChangeArgs : CancelEventArgs
	{
		#region Constructor

		/// <summary>
		/// Constructs BeforeSortColumnChangeArgs.
		/// </summary>
		/// <param name="oldColID">Current column that is being sorted.</param>
		/// <param name="newColID">New column to be sorted.</param>
		public BeforeSortColumnChangeArgs(string oldColID, string newColID)
		{
			OldColumnID = oldColID;
			NewColumnID = newColID;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the column currently being sorted.
		/// </summary>
		public string OldColumnID { get; private set; }

		/// <summary>
		/// Gets the new column to be sorted.
		/// </summary>
		public string NewColumnID { get; private set; }
		#endregion
	}

	/// <summary>
	/// Data for the AfterSortColumnChange event.
	/// </summary>
	public class AfterSortColumnChangeArgs : EventArgs
	{
		#region Constructor

		/// <summary>
		/// Constructs AfterSortColumnChangeArgs.
		/// </summary>
		/// <param name="newColID">New column that has been sorted.</param>
		public AfterSortColumnChangeArgs(string newColID)
		{
			NewColumnID = newColID;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the new column that has been sorted.
		/// </summary>
		public string NewColumnID { get; private set; }

		#endregion
	}
	#endregion
}
