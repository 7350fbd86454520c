/*
 * Shows a pie-chart data page whose rows hold a name, a value and a slice offset. It starts with
 * five random entries scaled to percentages. Validity is re-checked on grid events and collection
 * changes. The page is valid only with more than one row and no row reporting an error. Code
 * generation writes Python labels, fractions and explode offsets, then a pie call.
 */
using System;
using System.Text;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LorraRex {
	public partial class PlotPie : BasePlotInput {

		private Random rnd = new Random();
		private ObservableCollection<PieChartDataModel> dataTable = new ObservableCollection<PieChartDataModel>();

		public PlotPie() {

			InitializeComponent();

			this.dataGrid.ItemsSource = this.dataTable;
			this.dataGrid.AddingNewItem += (sender, e) => {
				DataList_CollectionChanged(this.dataTable, null);
			};
			this.dataGrid.CellEditEnding += (sender, e) => {
				// the edit reaches the row after this event
				this.Dispatcher.BeginInvoke(new Action(() => DataList_CollectionChanged(this.dataTable, null)));
			};
			this.dataGrid.RowEditEnding += (sender, e) => {
				DataList_CollectionChanged(this.dataTable, null);
			};
			// A row added through the grid gets a default name built from the collection's current
			// count.
			this.dataGrid.InitializingNewItem += (sender, e) => {
				(e.NewItem as PieChartDataModel).Name = "Dataset " + this.dataTable.Count;
			};

			this.dataTable.CollectionChanged += new NotifyCollectionChangedEventHandler(DataList_CollectionChanged);
			// Five random integers from 0 to 99 are drawn once and used for both the total and the
			// maximum.
			int[] vals = new int[] { rnd.Next(0, 100), rnd.Next(0, 100), rnd.Next(0, 100), rnd.Next(0, 100), rnd.Next(0, 100) };
			int totalVal = vals.Sum();
			int maxVal = vals.Max();
			for (int i = 0; i < vals.Length; i++) {
				// Each value becomes its percentage of the total, e.g. 10, 20, 30, 40, 0 give
				// 10.0, 20.0, 30.0, 40.0, 0.0. Every entry equal to the maximum, including ties,
				// is offset by 0.05.
				this.dataTable.Add(new PieChartDataModel() { Name = "Dataset " + (i + 1), Slice = (vals[i] == maxVal ? 0.05 : 0), Value = vals[i] * 100.0 / totalVal} );
            }
		}

        public override bool HasXAxis { get { return false; } }
		public override bool HasYAxis { get { return false; } }
		public override string PageName { get { return "Pie chart"; } }
		public override BitmapSource PageImage { get { return new BitmapImage(new Uri("pack://application:,,,/examU;component/Resources/chart_type_pie.png")); } }
		public override string PageTitle { get { return "Pie chart data"; } }
		public override string PageDescription { get { return "Enter/Import data to plot."; } }

		private void DataList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Valid starts false and becomes true only for a collection of more than one item in
			// which every Error is empty.
			this.Valid = false;
			if(sender.GetType() == typeof(ObservableCollection<PieChartDataModel>) && ((ObservableCollection<PieChartDataModel>)sender).Count > 1) {
				this.Valid = true;
				foreach(PieChartDataModel pcdm in (ObservableCollection<PieChartDataModel>)sender) {
					// Any Error other than the empty string, null included, marks the page
					// invalid.
					if(pcdm.Error != string.Empty) {
						this.Valid = false;
						break;
					}
				}
			}
		}

		protected override void OnGenerateCode(ref StringBuilder rsb) {
			// The labels are written without brackets, so two or more quoted names form a Python
			// tuple.
			string labels = "labels = ";
			string fracs = "fracs = [";
			string explode = "explode = (";
			for(int i = 0; i < this.dataTable.Count; i++) {
				if(i > 0) { labels += ", "; fracs += ", "; explode += ", "; }
				labels += "'" + Quote(this.dataTable[i].Name) + "'";
				// Values are written as entered and are not rescaled to sum to 100.
				fracs += this.dataTable[i].Value.ToString(CultureInfo.InvariantCulture);
				explode += this.dataTable[i].Slice.ToString(CultureInfo.InvariantCulture);
			}
			rsb.AppendLine(labels);
			rsb.AppendLine(fracs + "]");
			rsb.AppendLine(explode + ")");
			rsb.AppendLine("pie(fracs, explode=explode, labels=labels)");
        }
	}
}
