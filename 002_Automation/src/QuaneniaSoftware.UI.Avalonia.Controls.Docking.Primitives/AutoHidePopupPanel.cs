namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;
using global::Avalonia.Layout;

/// <summary>
/// Represents the panel an auto-hidden tool window container slides out in, with a splitter on its inner edge that
/// resizes it.
/// </summary>
[TemplatePart("PART_Splitter", typeof(AutoHidePopupSplitter))]
public class AutoHidePopupPanel : ContentControl
{
	/// <summary>
	/// Identifies the <see cref="Side"/> styled property.
	/// </summary>
	public static readonly StyledProperty<Dock> SideProperty = AutoHideTabStrip.SideProperty.AddOwner<AutoHidePopupPanel>();

	private AutoHidePopupSplitter? splitter;

	/// <summary>
	/// Initializes a new instance of the <see cref="AutoHidePopupPanel"/> class.
	/// </summary>
	/// <param name="dockHost">The dock host whose auto-hidden container the panel shows.</param>
	internal AutoHidePopupPanel(DockHost dockHost)
	{
		this.DockHost = dockHost;
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Gets the dock host whose auto-hidden container the panel shows.
	/// </summary>
	internal DockHost DockHost { get; }

	/// <summary>
	/// Gets or sets the side of the dock host the panel slides out from.
	/// </summary>
	public Dock Side
	{
		get => this.GetValue(SideProperty);
		set => this.SetValue(SideProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		this.splitter = e.NameScope.Find<AutoHidePopupSplitter>("PART_Splitter");
		this.UpdateSplitter();
	}

	/// <inheritdoc/>
	protected override void OnPointerEntered(PointerEventArgs e)
	{
		base.OnPointerEntered(e);

		// The popup stays open while the pointer is over it
		this.DockHost.GetAutoHidePopupController().PinPopup();
	}

	/// <inheritdoc/>
	protected override void OnPointerExited(PointerEventArgs e)
	{
		base.OnPointerExited(e);
		this.DockHost.GetAutoHidePopupController().UnpinPopup();
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == SideProperty)
		{
			this.UpdatePseudoClasses();
			this.UpdateSplitter();
		}
		else if (change.Property == ContentProperty)
			this.UpdateSplitter();
	}

	private void UpdatePseudoClasses()
	{
		var side = this.Side;
		this.PseudoClasses.Set(":left", side == Dock.Left);
		this.PseudoClasses.Set(":top", side == Dock.Top);
		this.PseudoClasses.Set(":right", side == Dock.Right);
		this.PseudoClasses.Set(":bottom", side == Dock.Bottom);
	}

	private void UpdateSplitter()
	{
		if (this.splitter == null)
			return;

		var side = this.Side;
		this.splitter.Side = side;
		this.splitter.Orientation = ((side == Dock.Left) || (side == Dock.Right)) ? Orientation.Horizontal : Orientation.Vertical;
		this.splitter.ElementBefore = ((side == Dock.Left) || (side == Dock.Top)) ? this.Content as Control : null;
		this.splitter.ElementAfter = ((side == Dock.Right) || (side == Dock.Bottom)) ? this.Content as Control : null;
	}
}
