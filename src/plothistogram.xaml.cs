/*
 * Shows a histogram data page backed by a collection of single numbers, seeded with 50 random
 * values. The page is valid only while there is more than one entry, and that is re-checked on
 * grid edits and on collection changes. Code generation writes the bin count from the up-down
 * control, the values as one list, and a hist call over them.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LorraRex {
	public partial class PlotHistogram : BasePlotInput {

		private Random rnd = new Random();
		/// <summary>
		/// The grid edits this collection directly, and code generation reads values from it in
		/// list order.
		/// </summary>
		private ObservableCollection<DoubleValueDataModel> dataTable = new ObservableCollection<DoubleValueDataModel>();

		public PlotHistogram () {
			InitializeComponent();
			this.dataGrid.ItemsSource = this.dataTable;
			this.dataGrid.AddingNewItem += (sender, e) => {
				// Grid events and the collection's own change event both recompute Valid, so edits
				// and additions made through the grid are covered as well as direct changes.
				this.Valid = this.dataGrid.Items.Count > 1;
			};
			this.dataGrid.CellEditEnding += (sender, e) => {
				this.Valid = this.dataGrid.Items.Count > 1;
			};
			this.dataGrid.RowEditEnding += (sender, e) => {
				this.Valid = this.dataGrid.Items.Count > 1;
			};
			this.dataTable.CollectionChanged += (sender, e) => {
				this.Valid = ((ObservableCollection<DoubleValueDataModel>)sender).Count > 1;
			};
			for(int i = 0; i < 50; i++) {
				// The values lie between 0.0 and 99.9, in tenths.
				this.dataTable.Add(new DoubleValueDataModel() { Value = rnd.Next(0, 1000) / 10.0 });
			}
		}

		public override bool HasXAxis { get { return true; } }
		public override bool HasYAxis { get { return true; } }
		public override string PageName { get { return "Histogram"; } }
		public override BitmapSource PageImage { get { return new BitmapImage(new Uri("pack://application:,,,/examU;component/Resources/chart_type_histogram.png")); } }
		public override string PageTitle { get { return "Histogram data"; } }
		public override string PageDescription { get { return "Enter/Import data to plot."; } }

		protected override void OnGenerateCode(ref StringBuilder rsb) {
			rsb.AppendLine("num_bins = " + this.udBins.Value);
			rsb.Append("data = [");
			for (int r = 0; r < this.dataTable.Count; r++) {
				if (r > 0) { rsb.Append(", "); }
				// The invariant culture makes every value use a dot as its decimal separator.
				rsb.Append(this.dataTable[r].Value.ToString(CultureInfo.InvariantCulture));
			}
			rsb.AppendLine("]");
			rsb.AppendLine("hist(data, bins=num_bins)");
		}
	}
}
