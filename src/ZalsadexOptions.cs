/*
 * Holds the log-deletion choices for compile and preview, and whether a separate background
 * process is used for the math engine. Each property raises PropertyChanged under its nameof name,
 * and only when the value changes. Both deletions default to off and the background process
 * defaults to on.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LorraRex
{
	[XmlRoot(ElementName = "examU")]
	public class ZalsadexOptions : INotifyPropertyChanged
	{
		[Description("Deletes the log file before each compilation.")]
		public bool DeleteLogOnCompile
		{
			get => _DeleteLogOnCompile;
			set
			{
				if (value != _DeleteLogOnCompile)
				{
					_DeleteLogOnCompile = value;
					Raise(nameof(DeleteLogOnCompile));
				}
			}
		}
		/// <summary>
		/// False means the existing log is kept before a compilation unless the user enables
		/// deletion.
		/// </summary>
		bool _DeleteLogOnCompile = false;

		[Description("Deletes the log file before each preview.")]
		public bool DeleteLogOnPreview
		{
			get => _DeleteLogOnPreview;
			set
			{
				if (value != _DeleteLogOnPreview)
				{
					_DeleteLogOnPreview = value;
					Raise(nameof(DeleteLogOnPreview));
				}
			}
		}
		bool _DeleteLogOnPreview = false;

		[Description("Use a separate background process for Matlab.")]
		public bool UseMatlabDaemon
		{
			get => _UseMatlabDaemon;
			set
			{
				if (value != _UseMatlabDaemon)
				{
					_UseMatlabDaemon = value;
					Raise(nameof(UseMatlabDaemon));
				}
			}
		}
		/// <summary>
		/// True by default, so the background process is used until the user turns it off.
		/// </summary>
		bool _UseMatlabDaemon = true;

		public event PropertyChangedEventHandler PropertyChanged;

		void Raise(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
