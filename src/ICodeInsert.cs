using System.Windows.Controls;

using XLSData = LorraRex.Excel.Workbook;

namespace LorraRex
{
	/// <summary>
	/// Interface to class that contains code to insert int a sheet.
	/// </summary>
	interface ICodeInsert
	{
		/// <summary>
		/// The code, to be inserted into the current sheet.
		/// </summary>
		string Code { get; }
		/// <summary>
		/// Open a dialog for the user to interact with. If the dialog is not cancelled, the code
		/// will be inserted.
		/// </summary>
		/// <returns>True if user standard interaction has been successful, else false.</returns>
		bool Dialog();
	} // interface ICodeInsert
}
