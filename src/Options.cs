/*
 * Groups the three settings sections into the single root object that GlobalOptions writes to
 * settings.xml. It rebroadcasts each section's change events with a section prefix, so one
 * subscriber sees every change.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LorraRex
{
	[XmlRoot(ElementName = "Options")]
	public class Options : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public EditorOptions EditorOptions { get; set; } = new EditorOptions();

		public ZalsadexOptions ZalsadexOptions { get; set; } = new ZalsadexOptions();

		public AppOptions AppOptions { get; set; } = new AppOptions();

		public Options()
		{
			// The forwarded sender is the section object, not this one, and a font size change
			// arrives as Editor/FontSize. Forwarding is tied to the section instances that exist
			// when this constructor runs.
			EditorOptions.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs("Editor/" + e.PropertyName));
			ZalsadexOptions.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs("examU/" + e.PropertyName));
			AppOptions.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs("Application/" + e.PropertyName));
		}
	}
}
