/*
 * Shows a bar-chart data page whose grid starts with three rows of random numbers under five
 * dataset columns. The page re-checks its validity whenever the grid's table changes. Code
 * generation turns the grid into Python text: a label list taken from the column headers and one
 * array per row. It then writes plotting calls whose form depends on two radio choices: vertical
 * or horizontal bars, and grouped or stacked bars.
 */
using System;
using System.Text;
using System.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LorraRex {
	public partial class PlotBar : BasePlotInput {

		private Random rnd = new Random();

		public PlotBar() {
			InitializeComponent();
			// Every table event reruns the same check, so Valid follows edits, deletions, clearing
			// and added rows.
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
			this.dataGrid.ColumnHeaders = new string[] { "Dataset A", "Dataset B", "Dataset C", "Dataset D", "Dataset E" };
			this.dataGrid.Rows = 3;
			for(int r = 0; r < this.dataGrid.Rows; r++) {
				// rnd.Next(0, 1000) yields 0 to 999, so dividing by 10.0 gives 0.0 to 99.9 with
				// one decimal, e.g. 537 becomes 53.7.
				this.dataGrid.DataTable.Rows[r][0] = rnd.Next(0, 1000) / 10.0;
				this.dataGrid.DataTable.Rows[r][1] = rnd.Next(0, 1000) / 10.0;
				this.dataGrid.DataTable.Rows[r][2] = rnd.Next(0, 1000) / 10.0;
				this.dataGrid.DataTable.Rows[r][3] = rnd.Next(0, 1000) / 10.0;
				this.dataGrid.DataTable.Rows[r][4] = rnd.Next(0, 1000) / 10.0;
			}
		}

		public override bool HasXAxis { get { return true; } }
		public override bool HasYAxis { get { return true; } }
		public override string PageName { get { return "Bar chart"; } }
		public override BitmapSource PageImage { get { return new BitmapImage(new Uri("pack://application:,,,/examU;component/Resources/chart_type_groupbar.png")); } }
		public override string PageTitle { get { return "Bar chart data"; } }
		public override string PageDescription { get { return "Enter/Import data to plot."; } }

		private void DataTable_Validate(DataTable table) {
			// A table with one column and one row is invalid; at least two rows are required.
			this.Valid = table.Columns.Count > 0 && table.Rows.Count > 1;
		}

		private void btnNewColumnData_Click(object sender, System.Windows.RoutedEventArgs e) {
			this.dataGrid.Cols++;
		}

		private void btnImport_Click(object sender, System.Windows.RoutedEventArgs e) {
			DataImport dlg = new DataImport();
			dlg.DecimalOnly = true;
			// The grid's table is replaced only when the dialog returns true, so cancelling keeps
			// the current data.
			if (dlg.ShowDialog() == true) {
				this.dataGrid.SetDataTable(dlg.Data);
			}
		}

		protected override void OnGenerateCode(ref StringBuilder rsb) {
            rsb.AppendLine("import numpy as np");
            string labels = "labels = [";
			foreach (string colName in this.dataGrid.ColumnHeaders) {
				// Comparing against the bare prefix detects whether any label has been added yet,
				// so commas fall only between names.
				if (labels != "labels = [") { labels += ", "; }
				labels += "'" + Quote(colName) + "'"; 
			}
			rsb.AppendLine(labels + "]");
			// Row r becomes a variable named row(r+1) holding one number per column; every cell
			// must hold a double, or the cast throws.
			for (int r = 0; r < this.dataGrid.Rows; r++) {
				string value = "row" + (r + 1) + " = numpy.array([";
				for (int c = 0; c < this.dataGrid.Cols; c++) {
					if (c > 0) { value += ", "; }
					// The invariant culture keeps a dot as the decimal separator whatever the UI
					// culture is, e.g. 53.7 rather than 53,7.
					value += ((double)this.dataGrid.DataTable.Rows[r][c]).ToString(CultureInfo.InvariantCulture);
				}
				rsb.AppendLine(value + "])");
			}
			if (this.rbBarDirectionV.IsChecked == true) {
				rsb.AppendLine("width = 0.75  # the width of the bars");
				if (this.rbBarStyleG.IsChecked == true) {
					// Grouped bars share the 0.75 slot width equally, e.g. three rows give swidth
					// = 0.25.
					rsb.AppendLine("swidth = width / " + this.dataGrid.Rows);
					rsb.AppendLine("x = np.arange(len(labels))");
					for (int r = 0; r < this.dataGrid.Rows; r++) {
						// Appending r before ".5" writes the number r + 0.5, so with three rows
						// the offsets are -0.25, 0 and 0.25, which centres the group on x.
						rsb.AppendLine("bar(x - width / 2 + " + r + ".5 * swidth, row" + (r + 1) + ", swidth, label='Row " + (r + 1) + "')");
					}
				} else {
					// For stacked bars, bottom collects the sum of the earlier rows, so the first
					// bar has no bottom argument and the third gets bottom=row1+row2.
					string bottom = "";
					for (int r = 0; r < this.dataGrid.Rows; r++) {
						rsb.Append("bar(labels, row" + (r + 1) + ", width, label='Row " + (r + 1) + "'");
						if (!String.IsNullOrEmpty(bottom)) { rsb.Append(",bottom=" + bottom); }
						rsb.AppendLine(")");
						if (r > 0) { bottom += "+"; }
						bottom += "row" + (r + 1);
					}
				}
			} else {
				rsb.AppendLine("height = 0.75  # the height of the bars");
				if (this.rbBarStyleG.IsChecked == true) {
					// The horizontal layout mirrors the vertical one, using heights in place of
					// widths and y in place of x.
					rsb.AppendLine("sheight = height / " + this.dataGrid.Rows);
					rsb.AppendLine("y = np.arange(len(labels))");
					for (int r = 0; r < this.dataGrid.Rows; r++) {
						rsb.AppendLine("barh(y - height / 2 + " + r + ".5 * sheight, row" + (r + 1) + ", sheight, label='Row " + (r + 1) + "')");
					}
				} else {
					// left accumulates the earlier rows the same way bottom does, so each
					// horizontal bar starts where the previous rows end.
					string left = "";
					for (int r = 0; r < this.dataGrid.Rows; r++) {
						rsb.Append("barh(labels, row" + (r + 1) + ", height, label='Row " + (r + 1) + "'");
						if (!String.IsNullOrEmpty(left)) { rsb.Append(",left=" + left ); }
						rsb.AppendLine(")");
						if (r > 0) { left += "+"; }
						left += "row" + (r + 1);
					}
				}

			}
		}
	}
}
