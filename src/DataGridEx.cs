using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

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
		/// The column names; setting it adds a column for each name.
		/// </summary>
		public string[] ColumnHeaders {
			get { return this.DataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(); }
			set {
				this.ItemsSource = null;
				foreach (string name in value) { AddColumn(name); }
				this.ItemsSource = this.DataTable.DefaultView;
			}
		}

		public int Rows {
			get { return this.DataTable.Rows.Count; }
			set {
				while (this.DataTable.Rows.Count < value) { this.DataTable.Rows.Add(this.DataTable.NewRow()); }
			}
		}

		public int Cols {
			get { return this.DataTable.Columns.Count; }
			set {
				this.ItemsSource = null;
				while (this.DataTable.Columns.Count < value) { AddColumn("Dataset " + (this.DataTable.Columns.Count + 1)); }
				this.ItemsSource = this.DataTable.DefaultView;
			}
		}

		/// <summary>
		/// Replaces columns and rows by those of the imported table, whose cells are all doubles.
		/// </summary>
		public void SetDataTable(DataTable data) {
			this.ItemsSource = null;
			this.DataTable.Clear();
			this.DataTable.Columns.Clear();
			foreach (DataColumn column in data.Columns) { AddColumn(column.ColumnName); }
			foreach (DataRow row in data.Rows) { this.DataTable.Rows.Add(row.ItemArray); }
			this.ItemsSource = this.DataTable.DefaultView;
		}

		/// <summary>
		/// Binds a generated column by its property descriptor: in a path, the column name's
		/// ".", "/", "[" and "]" would be syntax.
		/// </summary>
		protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e) {
			((DataGridBoundColumn)e.Column).Binding = new Binding { Path = new PropertyPath("(0)", e.PropertyDescriptor) };
			base.OnAutoGeneratingColumn(e);
		}

		private void AddColumn(string name) {
			this.DataTable.Columns.Add(new DataColumn(UniqueColumnName(this.DataTable, name), typeof(double)) { DefaultValue = 0.0 });
		}

		/// <summary>
		/// The name, or the name followed by the first free number from 2: column names must be unique within a table.
		/// </summary>
		internal static string UniqueColumnName(DataTable table, string name) {
			string unique = name;
			for (int i = 2; table.Columns.Contains(unique); i++) { unique = name + " " + i; }
			return unique;
		}
	}
}
