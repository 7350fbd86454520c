/*
 * Provides one process-wide settings object, created lazily on first access to Instance.
 * Construction loads settings.xml from the roaming profile's examU folder and falls back to
 * defaults on any failure. It then picks a writable temporary folder. Save writes the whole
 * Options tree back. Session keeps the list of open documents in session.lst beside the settings
 * file.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorraRex
{
	public sealed class GlobalOptions
	{
		/// <summary>
		/// Lazy's default mode runs the constructor once, even when several threads read Instance
		/// at the same time.
		/// </summary>
		static readonly Lazy<GlobalOptions> lazy = new Lazy<GlobalOptions>(() => new GlobalOptions());

		public static GlobalOptions Instance { get { return lazy.Value; } }

		Options opt = new Options();
		XmlSerializer serializer = new XmlSerializer(typeof(Options));

		GlobalOptions()
		{
			Filename = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\examU";
			if (!Directory.Exists(Filename))
			{
				Directory.CreateDirectory(Filename);
			}
			Filename += "\\settings.xml";
			try
			{
				using (FileStream fo = new FileStream(Filename, FileMode.Open))
				{
					// A missing or unreadable file lands in the empty catch and leaves the default
					// Options from the field initializer.
					opt = (Options)serializer.Deserialize(fo);
				}
			}
			catch { }

			// Preferably local temp directory
			var check = new string[]
			{
				Path.GetTempPath(),
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				Environment.GetFolderPath(Environment.SpecialFolder.Personal),
				@"C:\"
			};
			// Tries each candidate base folder in order. An existing examU folder there is first
			// deleted with all its contents, unless it holds the settings or another instance of the
			// program is running. It is then recreated and checked with a probe file
			// that is written and deleted. The first folder that passes wins. If none passes, Temp
			// is left at C:\examU.
			foreach (var item in check)
			{
				Temp = Path.Combine(item, "examU");
				if (Directory.Exists(Temp) && Temp != Path.GetDirectoryName(Filename) && Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1)
				{
					try
					{
						Directory.Delete(Temp, true);
					}
					catch
					{
					}
				}

				try
				{
					if (!Directory.Exists(Temp)) Directory.CreateDirectory(Temp);
				}
				catch
				{
					continue;
				}

				if (Directory.Exists(Temp))
				{
					try
					{
						File.WriteAllText(Path.Combine(Temp, "test.txt"), "test");
						File.Delete(Path.Combine(Temp, "test.txt"));
					}
					catch
					{
						continue;
					}
					break;
				}
			}
		}

		public void Save()
		{
			try
			{
				// Overwrites settings.xml. A failure is shown in a message box.
				using (TextWriter sw = new StreamWriter(Filename))
				{
					serializer.Serialize(sw, opt);
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Could not save the settings!\n" + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
		}

		public string Filename { get; private set; }

		[Description("Compiler")]
		public ZalsadexOptions ZalsadexOptions
		{
			get { return opt.ZalsadexOptions; }
			set { opt.ZalsadexOptions = value; }
		}

		[Description("Text editor")]
		public EditorOptions EditorOptions
		{
			get { return opt.EditorOptions; }
			set { opt.EditorOptions = value; }
		}

		[Description("Application")]
		public AppOptions AppOptions
		{
			get { return opt.AppOptions; }
			set { opt.AppOptions = value; }
		}

		public string Temp
		{
			get; private set;
		}

		public string[] Session
		{
			get
			{
				var info = new FileInfo(Filename);
				info = new FileInfo(info.Directory.FullName + @"\session.lst");
				// Returns an empty array when no list was saved.
				if (!info.Exists) return new string[] { };

				var all = new List<string>(File.ReadAllLines(info.FullName));
				// Walks backwards so that RemoveAt does not shift entries not yet checked.
				// Documents that no longer exist are dropped.
				for (int i = all.Count - 1; i >= 0; i--)
				{
					if (!File.Exists(all[i])) all.RemoveAt(i);
				}
				return all.ToArray();
			}
			set
			{
				var info = new FileInfo(Filename);
				info = new FileInfo(info.Directory.FullName + @"\session.lst");
				try
				{
					if (info.Exists)
					{
						info.Delete();
					}
					// A null or empty value leaves no list file, so the getter then returns an
					// empty array.
					if (value != null && value.Length > 0)
					{
						File.WriteAllLines(info.FullName, value);
					}
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show("Could not save the list of open documents!\n" + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				}
			}
		}
	}
}
