using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace LorraRex {
	/// <summary>
	/// A DataGrid over its own DataTable whose columns all hold doubles (0.0 by default).
	/// </summary>
	public class DataGridEx : DataGrid {

		public DataGridEx() {
			this.DataTable = new DataTable();
			this.ItemsSource = this.DataTable.DefaultView;
		}

		/// <summary>
		/// The table behind the grid; it stays the same object for the life of the grid.
		/// </summary>
		public DataTable DataTable { get; private set; }

		/// <summary>
		/// The column names; setting it renames the columns and adds the missing ones.
		/// </summary>
		public string[] ColumnHeaders {
			get { return this.DataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(); }
			set {
				this.ItemsSource = null;
				for (int c = 0; c < value.Length; c++) {
					if (c < this.DataTable.Columns.Count) { this.DataTable.Columns[c].ColumnName = value[c]; }
					else { AddColumn(value[c]); }
				}
				this.ItemsSource = this.DataTable.DefaultView;
			}
		}

		public int Rows {
			get { return this.DataTable.Rows.Count; }
			set {
				while (this.DataTable.Rows.Count < value) { this.DataTable.Rows.Add(this.DataTable.NewRow()); }
				while (this.DataTable.Rows.Count > value) { this.DataTable.Rows.RemoveAt(this.DataTable.Rows.Count - 1); }
			}
		}

		public int Cols {
			get { return this.DataTable.Columns.Count; }
			set {
				this.ItemsSource = null;
				while (this.DataTable.Columns.Count < value) { AddColumn("Dataset " + (this.DataTable.Columns.Count + 1)); }
				while (this.DataTable.Columns.Count > value) { this.DataTable.Columns.RemoveAt(this.DataTable.Columns.Count - 1); }
				this.ItemsSource = this.DataTable.DefaultView;
			}
		}

		/// <summary>
		/// Replaces columns and rows by those of the imported table; cells that are no number become 0.0.
		/// </summary>
		public void SetDataTable(DataTable data) {
			this.ItemsSource = null;
			this.DataTable.Clear();
			this.DataTable.Columns.Clear();
			foreach (DataColumn column in data.Columns) { AddColumn(column.ColumnName); }
			foreach (DataRow row in data.Rows) {
				DataRow newRow = this.DataTable.NewRow();
				for (int c = 0; c < data.Columns.Count; c++) {
					double value;
					if (row[c] is double) { newRow[c] = row[c]; }
					else if (double.TryParse(row[c].ToString(), out value)) { newRow[c] = value; }
				}
				this.DataTable.Rows.Add(newRow);
			}
			this.ItemsSource = this.DataTable.DefaultView;
		}

		private void AddColumn(string name) {
			// column names must be unique within the table
			string unique = name;
			for (int i = 2; this.DataTable.Columns.Contains(unique); i++) { unique = name + " " + i; }
			this.DataTable.Columns.Add(new DataColumn(unique, typeof(double)) { DefaultValue = 0.0 });
		}
	}
}
