using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents an adorner that is used to show a container for a key tip.
	/// </summary>
	internal class KeyTipAdorner : Canvas, IDisposable
	{
		private bool isDisposed;
		private readonly InputElement adornedElement;
		private readonly KeyTip? keyTip;

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyTipAdorner"/> class.
		/// </summary>
		/// <param name="adornedElement">The element this adorner will adorn.</param>
		/// <param name="keyTipText">The key tip text.</param>
		public KeyTipAdorner(InputElement adornedElement, string keyTipText)

		{
            // The key tip starts with the adorned element's enabled state. The PropertyChanged
            // handler below keeps it in sync afterwards.
            this.adornedElement = adornedElement ?? throw new ArgumentNullException(nameof(adornedElement));

            this.keyTip = new KeyTip()
			{
				IsEnabled = adornedElement.IsEnabled,
				Text = keyTipText,
			};

			// This subscription lets the adorned element reference the adorner. Dispose removes
			// it.
			this.adornedElement.PropertyChanged += new EventHandler<AvaloniaPropertyChangedEventArgs>(this.OnAdornedElement_PropertyChanged);

            // Add children
            this.Children.Add(this.keyTip);
		}

		/// <summary>
		/// Frees resources owned by this object.
		/// </summary>
		public void Dispose()
		{
			// Repeated calls only do the cleanup once.
			if (!this.isDisposed)
			{
				// Detatch event handlers
				if (this.AdornedElement != null)
					this.AdornedElement.PropertyChanged -= new EventHandler<AvaloniaPropertyChangedEventArgs>(this.OnAdornedElement_PropertyChanged);

				// Remove children
				this.Children.Clear();

				this.isDisposed = true;
			}
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns the element that the adorner is adorning.
		/// </summary>
		private InputElement AdornedElement
		{
			get { return this.adornedElement; }
		}

		/// <summary>
		/// Invoked when a property of the <see cref="AdornedElement"/> changes.
		/// </summary>
		private void OnAdornedElement_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			if (e.Property == InputElement.IsEnabledProperty)
				this.OnAdornedElementIsEnabledChanged(sender, e);
		}

		/// <summary>
		/// Invoked when the <see cref="InputElement.IsEnabled"/> property of the <see cref="AdornedElement"/> changes.
		/// </summary>
		private void OnAdornedElementIsEnabledChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			if ((this.keyTip != null) && (this.AdornedElement != null))
			{
				this.keyTip.IsEnabled = this.AdornedElement.IsEnabled;
				this.UpdateVisual();
			}
		}

		/// <summary>
		/// Updates the adorner's visual presentation.
		/// </summary>
		private void UpdateVisual()
		{
			// The adorner is moved to the end of the layer's children, which puts it on top. If
			// the element has no adorner layer, nothing happens. If the adorner was not already in
			// the layer, it is still added.
			AdornerLayer? layer = AdornerLayer.GetAdornerLayer(this.AdornedElement);
			if (layer != null)
			{
				layer.Children.Remove(this);
				layer.Children.Add(this);
			}
        }

		/// <summary>
		/// Arranges the content of the <see cref="KeyTipAdorner"/>.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that the object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			if (this.keyTip != null)
				this.keyTip.Arrange(new Rect(finalSize));
			return finalSize;
		}

		/// <summary>
		/// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="KeyTipAdorner"/>-derived class.
		/// </summary>
		/// <param name="constraint">The available size that parent elements can give to child objects.</param>
		/// <returns>The size that this element determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
		protected override Size MeasureOverride(Size constraint)
		{
			if (this.keyTip != null)
				this.keyTip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			return (this.keyTip != null ? this.keyTip.DesiredSize : new Size());
		}

		/// <summary>
		/// Updates the location of the key tip.
		/// </summary>
		public void UpdateLocation(KeyTipOpeningEventArgs e)
		{
			// This uses MeasureOverride to make sure the DesiredSize on the KeyTipAdorner
			// is up to date.
			this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

			// Update to the adorned element's render size
			Rect adornedRect = this.AdornedElement.Bounds;

			// Position the key tip adorner
			double x;
			// Both coordinates are relative to the adorned element's top-left corner, not its
			// position in the parent. The event offsets are added, and the result is rounded away
			// from zero to whole units, so 12.5 gives 13 and -2.5 gives -3.
			double y;

			// Get the DesiredSize of the key tip
			Size desiredSize = this.keyTip!.DesiredSize;

			// Do horizontal placement
			switch (e.HorizontalAlignment)
			{
				// Unrecognised alignment values fall back to centering. For example, with a target
				// width of 40 and a key tip width of 16, x = 20 - 8 = 12.
				case KeyTipHorizontalAlignment.KeyTipCenterAtTargetCenter:
				default:
					x = (adornedRect.Size.Width / 2) - (desiredSize.Width / 2);
					break;
				case KeyTipHorizontalAlignment.KeyTipCenterAtTargetLeft:
					x = 0 - (desiredSize.Width / 2);
					break;
				case KeyTipHorizontalAlignment.KeyTipCenterAtTargetRight:
					x = adornedRect.Size.Width - (desiredSize.Width / 2);
					break;
				case KeyTipHorizontalAlignment.KeyTipLeftAtTargetCenter:
					x = (adornedRect.Size.Width / 2);
					break;
				case KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft:
					x = 0;
					break;
				case KeyTipHorizontalAlignment.KeyTipLeftAtTargetRight:
					x = adornedRect.Size.Width;
					break;
				case KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter:
					x = (adornedRect.Size.Width / 2) - desiredSize.Width;
					break;
				case KeyTipHorizontalAlignment.KeyTipRightAtTargetLeft:
					// The key tip sits entirely to the left of the target. With a tip width of 16,
					// x = -16.
					x = 0 - desiredSize.Width;
					break;
				case KeyTipHorizontalAlignment.KeyTipRightAtTargetRight:
					x = adornedRect.Size.Width - desiredSize.Width;
					break;
			}

			// Do vertical placement
			switch (e.VerticalAlignment)
			{
				case KeyTipVerticalAlignment.KeyTipCenterAtTargetCenter:
				default:
					// With a target height of 22 and a key tip height of 14, y = 11 - 7 = 4.
					y = (adornedRect.Size.Height / 2) - (desiredSize.Height / 2);
					break;
				case KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom:
					y = adornedRect.Size.Height - (desiredSize.Height / 2);
					break;
				case KeyTipVerticalAlignment.KeyTipCenterAtTargetTop:
					y = 0 - (desiredSize.Height / 2);
					break;
				case KeyTipVerticalAlignment.KeyTipBottomAtTargetCenter:
					y = (adornedRect.Size.Height / 2) - desiredSize.Height;
					break;
				case KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom:
					y = adornedRect.Size.Height - desiredSize.Height;
					break;
				case KeyTipVerticalAlignment.KeyTipBottomAtTargetTop:
					y = 0 - desiredSize.Height;
					break;
				case KeyTipVerticalAlignment.KeyTipTopAtTargetCenter:
					y = (adornedRect.Size.Height / 2);
					break;
				case KeyTipVerticalAlignment.KeyTipTopAtTargetBottom:
					y = adornedRect.Size.Height;
					break;
				case KeyTipVerticalAlignment.KeyTipTopAtTargetTop:
					y = 0;
					break;
			}

            ((Visual)this.keyTip!).RenderTransform = new TranslateTransform(Math.Round(x + e.HorizontalOffset, MidpointRounding.AwayFromZero), Math.Round(y + e.VerticalOffset, MidpointRounding.AwayFromZero));
        }
	}
}
