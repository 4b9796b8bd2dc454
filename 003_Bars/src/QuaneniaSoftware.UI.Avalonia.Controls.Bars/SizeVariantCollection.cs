using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// A collection of <see cref="SizeVariant" /> objects.
/// </summary>
public class SizeVariantCollection : ObservableCollection<SizeVariant> {
	
}
