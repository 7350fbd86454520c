/*
 * A dialog sets up its number boxes from the image size, frame size and starting point, and links
 * each box to its slider in both directions. Position reads or sets the boxes, and OK closes the
 * dialog with a true result.
 */
using System.Windows;

namespace LorraRex
{
    public partial class SetPosition : Window
    {
        public SetPosition(Size img, Size box, Point pos)
        {
            Icon = App.GetIcon();
            InitializeComponent();
            valueX.Minimum = 0;
            valueY.Minimum = 0;
            // The limit is the image size minus the frame size, each truncated first: an 800-wide
            // image in a 300-wide frame allows X from 0 to 500.
            valueX.Maximum = (int)img.Width - (int)box.Width;
            valueY.Maximum = (int)img.Height - (int)box.Height;
            valueX.ValueChanged += (sender, e) =>
            {
                // The inequality check stops the two handlers from setting each other back and
                // forth forever.
                if (valueX.Value != (int)sliderX.Value)
                    sliderX.Value = valueX.Value;
            };
            sliderX.ValueChanged += (sender, e) =>
            {
                if (valueX.Value != (int)sliderX.Value)
                    valueX.Value = (int)sliderX.Value;
            };
            // This runs after the handlers are attached so the slider also moves to the starting
            // position.
            valueX.Value = (int)pos.X;
            valueY.ValueChanged += (sender, e) =>
            {
                if (valueY.Value != (int)sliderY.Value)
                    sliderY.Value = valueY.Value;
            };
            sliderY.ValueChanged += (sender, e) =>
            {
                if (valueY.Value != (int)sliderY.Value)
                    valueY.Value = (int)sliderY.Value;
            };
            valueY.Value = (int)pos.Y;
        }

        public Point Position
        {
            // The boxes hold the values, so slider positions count only after being truncated into
            // them.
            get { return new Point(valueX.Value, valueY.Value); }
            set
            {
                valueX.Value = (int)value.X;
                valueY.Value = (int)value.Y;
            }
        }
        
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
