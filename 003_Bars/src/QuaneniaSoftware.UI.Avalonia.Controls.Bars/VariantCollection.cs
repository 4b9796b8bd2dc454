using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// A collection of <see cref="VariantBase" /> objects.
/// </summary>
public class VariantCollection : ObservableCollection<VariantBase> {
	
}
