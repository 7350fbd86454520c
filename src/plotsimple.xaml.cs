/*
 * Shows a line-plot data page whose grid starts with ten rows of random numbers in two dataset
 * columns. The page re-checks its validity on each table change. Code generation gathers each
 * column's values under its header name. It then writes one plot call per column, labelled with
 * that header.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LorraRex {
	public partial class PlotSimple : BasePlotInput {

		private Random rnd = new Random();

		public PlotSimple() {
			InitializeComponent();
			// Each table event runs the same check, so Valid stays current after edits, deletions,
			// clearing and added rows.
			this.dataGrid.DataTable.ColumnChanged += (sender, e) => {
				DataTable_Validate((DataTable)sender);
			};
			this.dataGrid.DataTable.RowChanged += (sender, e) => {
				DataTable_Validate((DataTable)sender);
			};
			this.dataGrid.DataTable.RowDeleted += (sender, e) => {
				DataTable_Validate((DataTable)sender);
			};
			this.dataGrid.DataTable.TableCleared += (sender, e) => {
				DataTable_Validate((DataTable)sender);
			};
			this.dataGrid.DataTable.TableNewRow += (sender, e) => {
				DataTable_Validate((DataTable)sender);
			};
			this.dataGrid.ColumnHeaders = new string[] { "Dataset A", "Dataset B" };
			this.dataGrid.Rows = 10;
			for(int r = 0; r < this.dataGrid.Rows; r++) {
				// Each cell gets a value from 0.0 to 99.9 in tenths.
				this.dataGrid.DataTable.Rows[r][0] = rnd.Next(0, 1000) / 10.0;
				this.dataGrid.DataTable.Rows[r][1] = rnd.Next(0, 1000) / 10.0;
			}
		}

		public override bool HasXAxis { get { return true; } }
		public override bool HasYAxis { get { return true; } }
		public override string PageName { get { return "Simple plot"; } }
		public override BitmapSource PageImage { get { return new BitmapImage(new Uri("pack://application:,,,/examU;component/Resources/chart_type_line.png")); } }
		public override string PageTitle { get { return "Simple chart data"; } }
		public override string PageDescription { get { return "Enter/Import data to plot."; } }

		private void DataTable_Validate(DataTable table) {
			// At least one column and two rows are required.
			this.Valid = table.Columns.Count > 0 && table.Rows.Count > 1;
		}

		private void btnNewColumnData_Click(object sender, System.Windows.RoutedEventArgs e) {
			this.dataGrid.Cols++;
		}

		private void btnImport_Click(object sender, System.Windows.RoutedEventArgs e) {
			DataImport dlg = new DataImport();
			dlg.DecimalOnly = true;
			if (dlg.ShowDialog() == true) {
				this.dataGrid.SetDataTable(dlg.Data);
			}
		}

		protected override void OnGenerateCode(ref StringBuilder rsb) {
			// The map is keyed by header name; Dictionary.Add throws on a repeated key, so the
			// headers must be distinct.
			Dictionary<string, List<string>> data = new Dictionary<string, List<string>>();
			string[] cols = this.dataGrid.ColumnHeaders;
			foreach (string col in cols) { data.Add(col, new List<string>()); }
			for (int r = 0; r < this.dataGrid.Rows; r++) {
				// Cell index c matches header position c, so each value goes into the list of the
				// column it came from.
				for (int c = 0; c < cols.Length; c++) {
					// Cells must hold doubles for the cast. The invariant culture writes a dot
					// separator, e.g. 12.5.
					data[cols[c]].Add(((double)this.dataGrid.DataTable.Rows[r][c]).ToString(CultureInfo.InvariantCulture));
				}
			}
			foreach (KeyValuePair<string, List<string>> pair in data) {
				// Each column becomes one line such as plot([53.7,12],label='Dataset A'); with the
				// values joined by commas and no spaces.
				rsb.AppendLine("plot([" + string.Join(",", pair.Value) + "],label='" + Quote(pair.Key) +  "');");
			}
		}
	}
}
