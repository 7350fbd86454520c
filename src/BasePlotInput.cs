using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LorraRex {
	/// <summary>
	/// Label and grid of one plot axis.
	/// </summary>
	public class AxisSettings {
		public string Label { get; set; }
		public bool ShowGrid { get; set; }
	}

	/// <summary>
	/// The data page of one plot type in the plot assistant; it writes the matplot block of the plot.
	/// </summary>
	public abstract class BasePlotInput : UserControl {

		public static readonly DependencyProperty ValidProperty = DependencyProperty.Register("Valid", typeof(bool), typeof(BasePlotInput), new PropertyMetadata(false));

		public abstract bool HasXAxis { get; }
		public abstract bool HasYAxis { get; }
		public abstract string PageName { get; }
		public abstract BitmapSource PageImage { get; }
		public abstract string PageTitle { get; }
		public abstract string PageDescription { get; }

		/// <summary>
		/// Whether the entered data can be plotted.
		/// </summary>
		public bool Valid {
			get { return (bool)GetValue(ValidProperty); }
			set { SetValue(ValidProperty, value); }
		}

		/// <summary>
		/// Appends the pyplot lines that draw the data.
		/// </summary>
		protected abstract void OnGenerateCode(ref StringBuilder rsb);

		/// <summary>
		/// Returns the matplot block: the plot, then title, axis labels, grid and legend where given.
		/// </summary>
		public string GenerateCode(string title, AxisSettings x, AxisSettings y, bool legend) {
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("@matplot@");
			OnGenerateCode(ref sb);
			if (!string.IsNullOrEmpty(title)) { sb.AppendLine("title('" + Quote(title) + "')"); }
			if (this.HasXAxis && !string.IsNullOrEmpty(x.Label)) { sb.AppendLine("xlabel('" + Quote(x.Label) + "')"); }
			if (this.HasYAxis && !string.IsNullOrEmpty(y.Label)) { sb.AppendLine("ylabel('" + Quote(y.Label) + "')"); }
			bool gridX = this.HasXAxis && x.ShowGrid;
			bool gridY = this.HasYAxis && y.ShowGrid;
			if (gridX && gridY) { sb.AppendLine("grid(True)"); }
			else if (gridX) { sb.AppendLine("grid(True, axis='x')"); }
			else if (gridY) { sb.AppendLine("grid(True, axis='y')"); }
			if (legend) { sb.AppendLine("legend()"); }
			sb.Append("@;matplot@");
			return sb.ToString();
		}

		protected static string Quote(string text) {
			return text.Replace("\\", "\\\\").Replace("'", "\\'");
		}
	}
}
