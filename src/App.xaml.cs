/*
 * Wires crash handling into application startup and supplies static helpers for the windows: the
 * folder of the running assembly, the program icon read from an embedded resource, and a
 * two-column grid of version labels. The constructor registers two handlers on the CrashReport
 * singleton, one for the app domain and one for the UI dispatcher. The helpers share no state, so
 * they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorraRex
{

    public partial class App : Application
    {
        public App()
        {
            // Add unhandled exception handlers
            AppDomain.CurrentDomain.UnhandledException += CrashReport.Instance.CurrentDomain_UnhandledException;
            // UI-thread exceptions go to the dispatcher event, while the app-domain event sees
            // exceptions from other threads, so both registrations are needed.
            Current.DispatcherUnhandledException += CrashReport.Instance.Current_DispatcherUnhandledException;
        }

        /// <summary>
        /// Get executable folder
        /// </summary>
        public static string GetFolder()
        {
            // Location is the assembly file's path, and Directory is its parent folder, so a file
            // at ...\bin\app.exe gives ...\bin.
            FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            return fi.Directory.FullName;
        }

        /// <summary>
        /// Get icon ImageSource
        /// </summary>
        public static ImageSource GetIcon()
        {
            try
            {
                // The resource is read from the assembly that defines Python, and the name must
                // match exactly, or the stream is null and the create call below throws.
                using (var stream = typeof(Python).Assembly.GetManifestResourceStream("examU.Resources.examu.ico"))
                {
                    // OnLoad decodes all pixels now, so the frame still works after the using
                    // block disposes the stream.
                    return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
            catch
            {
                // Any failure yields null, so callers must cope with having no icon.
                return null;
            }   
        }

        /// <summary>
        /// Create version box
        /// </summary>
        public static Grid CreateVersionBox(Version mv, Version pv, string git)
        {
            // Create grid
            Grid grid = new Grid();

            // Make rows
            List<string[]> items = new List<string[]>();
            // Only values that are present get rows, so with pv null the Git row moves up to row
            // 1.
            if (mv != null)
            {
                items.Add(new string[] { "examU Free version:", mv.ToString() });
            }
            if (pv != null)
            {
                items.Add(new string[] { "Python version:", pv.ToString() });
            }
            if (!string.IsNullOrEmpty(git))
            {
                items.Add(new string[] { "Git:", git });
            }

            // Create columns
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Auto) });
            // Both columns are auto-sized: labels go in column 0 and values in column 1.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Auto) });

            // Add rows
            for (int i = 0; i < items.Count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });

                // Text items
                for (int j = 0; j < 2; j++)
                {
                    TextBlock block = new TextBlock()
                    {
                        Text = items[i][j],
                        Margin = new Thickness(6, 2, 6, 2)
                    };
                    grid.Children.Add(block);
                    // Row i matches the item index, and column j picks the label (0) or the value
                    // (1).
                    Grid.SetRow(block, i);
                    Grid.SetColumn(block, j);
                }
            }

            // If all three inputs are missing, the grid comes back with no rows.
            return grid;
        }
    }
}
