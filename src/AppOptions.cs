/*
 * Holds application-wide choices: the image-scaling question on drag and drop, the update behavior
 * shown in settings, and session restore at startup. The two boolean setters raise PropertyChanged
 * only on a real change.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LorraRex
{
	[XmlRoot(ElementName = "Application")]
	public class AppOptions : INotifyPropertyChanged
	{
		[Description("Question with drag & drop if images should be scaled larger than 600x400")]
		public bool AskScaling
		{
			get => _AskScaling;
			set
			{
				if (value != _AskScaling)
				{
					_AskScaling = value;
					Raise(nameof(AskScaling));
				}
			}
		}
		/// <summary>
		/// True by default, so the scaling question is asked until the user turns it off.
		/// </summary>
		bool _AskScaling = true;

		[Description("Update behavior")]
		public OptionAutoUpdate AutoUpdate
		{
			get
			{
				return _AutoUpdate;
			}
			set
			{
				// Dummy
			}
		}
		OptionAutoUpdate _AutoUpdate;

		[Description("Open the last opened documents at startup")]
		public bool SaveSession
		{
			get => _SaveSession;
			set
			{
				if (value != _SaveSession)
				{
					_SaveSession = value;
					Raise(nameof(SaveSession));
				}
			}
		}
		/// <summary>
		/// True by default. GlobalOptions.Session supplies the documents that are reopened.
		/// </summary>
		bool _SaveSession = true;

		public event PropertyChangedEventHandler PropertyChanged;

		void Raise(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
