using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for Matplot.xaml
    /// </summary>
    public partial class Matplot : Window, ICodeInsert
    {
        List<BasePlotInput> plotTypes = new List<BasePlotInput>();

        /// <summary>
        /// Initialize the matplot problem editor dialog
        /// </summary>
        public Matplot()
        {
            DataContext = this;

            foreach (Type tp in typeof(BasePlotInput).Assembly.GetTypes())
                if(tp.IsSubclassOf(typeof(BasePlotInput)))
                    plotTypes.Add((BasePlotInput)Activator.CreateInstance(tp));

            InitializeComponent();

            lstPlots.ItemsSource = plotTypes;
            lstPlots.SelectedIndex = 0;

            wizard.SelectedPage = IntroPage;

            KeyUp += (snd, args) =>
            {
                if (args.Key == Key.Escape)
                {
                    DialogResult = false;
                    Close();
                }
            };
        }

        /// <summary>
        /// Get the generated code after this dialog is closed
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Called when the help button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Help(object sender, RoutedEventArgs e)
        {
            Process.Start("https://matplotlib.org/");
        }

        /// <summary>
        /// Called when another plot type is selected: the data page shows that plot; without a
        /// selection there is no next page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstPlots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BasePlotInput plotType = (BasePlotInput)lstPlots.SelectedItem;
            IntroPage.CanSelectNextPage = plotType != null;
            if (plotType == null)
                return;
            DataPage.Content = plotType;
            DataPage.Title = plotType.PageTitle;
            DataPage.Description = plotType.PageDescription;
            DataPage.SetBinding(WizardPage.CanSelectNextPageProperty, new Binding("Valid") { Source = plotType });
        }

        /// <summary>
        /// Called when the finish button from the last page is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Finish_Click(object sender, RoutedEventArgs e)
        {
            BasePlotInput plotType = (BasePlotInput)lstPlots.SelectedItem;
            string title = tbTitle.Text;
            AxisSettings x = new AxisSettings() { Label = tbXAxis.Text, ShowGrid = cbXGrid.IsChecked == true };
            AxisSettings y = new AxisSettings() { Label = tbYAxis.Text, ShowGrid = cbYGrid.IsChecked == true };

            this.Code = plotType.GenerateCode(title, x, y, cbLegend.IsChecked == true);
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Called when the cancel button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Shows the matplot editor as dialog and gets whether a new matplot code was generated.
        /// </summary>
        /// <returns>True, if the user generated code with this dialog, otherwise false</returns>
        public bool Dialog()
        {
            return ShowDialog() == true;
        }
    }
}
