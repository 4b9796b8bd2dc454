using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Converters;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using System;

namespace QuaneniaSoftware.Internal {

	/// <summary>
	/// Encapsulates behavior common to chromed floating <see cref="Window"/> objects.
	/// </summary>
	/// <remarks>
	/// This is an infrastructural class and not intended to be used directly from source code.
	/// </remarks>
	internal abstract class FloatingWindowHostBase : DockHostAdapter, FloatingRequest, DockRequest {

#region Private Members

		private bool _isClosing;
		private ChromedWindow _form;
		private bool _isSizeSynced;
		private FloatingWindowDragController _site;

#endregion

#region Public Properties

		/// <summary>
		/// Returns the <see cref="Window"/> object used to represent the floating window.
		/// </summary>
		/// <value>The <see cref="Window"/> object used to represent the floating window.</value>
		public override Window GetFloatingWindow() => _form;

#endregion

#region Abstract Members

		/// <summary>
		/// Returns the pending position of the window, if any.
		/// </summary>
		/// <returns>The pending position of the window, if any.</returns>
		protected abstract PixelPoint? GetPendingPosition();

		/// <summary>
		/// Creates the <see cref="ChromedWindow"/> used to represent the floating window.
		/// </summary>
		/// <returns>The <see cref="ChromedWindow"/> that was created.</returns>
		protected abstract ChromedWindow CreateChromedWindow();

#endregion

#region Constructor

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		protected FloatingWindowHostBase(DockHost owner) : base(owner) {
			var form = this.CreateChromedWindow();

			this.SetSizeSynced(true);

			form.Width = owner.FloatingWindowSize.Width.ClampToRange(form.MinWidth, form.MaxWidth);
			form.Height = owner.FloatingWindowSize.Height.ClampToRange(form.MinHeight, form.MaxHeight);

			var preferredLocation = owner.FloatingWindowLocation;
			if (preferredLocation != null) {
				var pixelPoint = new PixelPoint((int)preferredLocation.Value.X.Round(), (int)preferredLocation.Value.Y.Round());
				form.WindowStartupLocation = WindowStartupLocation.Manual;
				form.MoveTo(pixelPoint);
			}
			else
				form.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			this.SetChromedWindow(form);
		}

#endregion

#region Private Methods

		private void DragController_PreviewEnded(object? sender, EventArgs e) => this.OnSiteChanged();

		private void Form_Closed(object? sender, EventArgs e) {
			var form = this.GetChromedWindow();
			if (form != null)
				form.Content = null;

			this.OnHostClosed();
			this.SetChromedWindow(null);
		}

		private void Form_Closing(object? sender, WindowClosingEventArgs e) {
			if (e.CloseReason != WindowCloseReason.WindowClosing)
				return;

			if (_isClosing || e.Cancel)
				return;

			var dockHost = this.DockHost;
			if (dockHost == null)
				return;

			if (!dockHost.CanClose) {
				e.Cancel = true;
				return;
			}

			try {
				_isClosing = true;

				// Raise cancel events
				e.Cancel = !dockHost.Close(dockHost.HasDeferredContent());
			}
			finally { _isClosing = false; }
		}

		private void Form_Loaded(object? sender, RoutedEventArgs e) => this.OnWindowLoaded();

		private void Form_PositionChanged(object? sender, PixelPointEventArgs e) {
			var form = this.GetChromedWindow();
			if (form == null || this.DockHost == null)
				return;

			if (form.WindowState == WindowState.Normal)
				this.UpdatePreferredLocation();

			var site = this.DockSite;
			if (site == null)
				return;

			if (!site.HasActiveDockView())
				return;

			var position = this.GetPendingPosition();
			if (position.HasValue) {
				var point = position.GetValueOrDefault();
				site.NotifyWindowDragMove(new Point(point.X, point.Y));
			}
		}

		private void Form_SizeChanged(object? sender, SizeChangedEventArgs e) {
			var form = this.GetChromedWindow();
			if (form == null)
				return;

			var dockHost = this.DockHost;
			if (dockHost == null)
				return;

			var newSize = e.NewSize;
			var dockedElement = dockHost.Child as DockedElement;
			if (dockedElement != null) {
				var actualSize = dockHost.FloatingWindowSize;
				if (!actualSize.Width.IsCloseTo(newSize.Width))
					dockedElement.DockedSize = new Size(newSize.Width, dockedElement.DockedSize.Height);

				actualSize = dockHost.FloatingWindowSize;
				if (!actualSize.Height.IsCloseTo(newSize.Height))
					dockedElement.DockedSize = new Size(dockedElement.DockedSize.Width, newSize.Height);
			}

			if (form.WindowState == WindowState.Normal)
				dockHost.FloatingWindowSize = newSize;
		}

		private void Form_StateChanged(object? sender, EventArgs e) {
			var form = this.GetChromedWindow();
			if (form == null)
				return;

			var dockHost = this.DockHost;
			if (dockHost == null)
				return;

			dockHost.FloatingWindowState = form.WindowState;
			this.OnWindowStateChanged();
		}

		private void UpdatePreferredLocation() {
			var dockHost = this.DockHost;
			if (dockHost != null)
				dockHost.FloatingWindowLocation = new Point(this.GetWindowPosition().X, this.GetWindowPosition().Y);
		}

		private void SetSite(FloatingWindowDragController? value) => _site = value;

#endregion

#region Protected Methods

		/// <summary>
		/// Called when docking starts and the floating window size should be resolved.
		/// </summary>
		protected override void OnDockingStarted() {
			var form = this.GetChromedWindow();
			if (form == null || form.WindowState != WindowState.Normal)
				return;

			var dockHost = this.DockHost;
			if (dockHost == null)
				return;

			var site = this.DockSite;
			if (site == null)
				return;

			var size = dockHost.FloatingWindowSize;
			var args = new FloatingWindowOpeningEventArgs(dockHost) { Size = size };
			site.RaiseFloatingWindowOpening(args);

			var newSize = args.Size;
			if (!size.Width.IsCloseTo(newSize.Width))
				form.Width = newSize.Width;
			if (!size.Height.IsCloseTo(newSize.Height))
				form.Height = newSize.Height;
		}

		/// <summary>
		/// Attaches to the drag controller of the dock site.
		/// </summary>
		protected void AttachToDockSite() {
			if (this.GetSite() != null)
				return;

			var site = this.DockSite;
			if (site == null || this.DockHost == null)
				return;

			var dragController = site.ResolveDockView(this);
			dragController.AddPreviewEnded(new EventHandler(this.DragController_PreviewEnded));
			this.SetSite(dragController);
		}

		/// <summary>
		/// Detaches from the drag controller of the dock site.
		/// </summary>
		protected void ClearSiteSubscription() {
			var site = this.GetSite();
			if (site == null)
				return;

			site.RemovePreviewEnded(new EventHandler(this.DragController_PreviewEnded));
			this.SetSite(null);
		}

		/// <summary>
		/// Returns the drag controller the window is attached to.
		/// </summary>
		/// <returns>The drag controller the window is attached to.</returns>
		protected FloatingWindowDragController? GetSite() => _site;

		/// <summary>
		/// Called when the window is docked and no longer floating.
		/// </summary>
		protected override void OnGuideDocked() {
			if (this.DockHost == null)
				return;

			this.DockHost = null;

			if (_isClosing)
				return;

			_form?.Close();
		}

		/// <summary>
		/// Applies a pointer-initiated drag to the floating window.
		/// </summary>
		/// <param name="e">The event arguments of the pointer that started the drag.</param>
		protected override void ApplyDockSite(PointerSourceEventArgs e) {
			var form = this.GetChromedWindow();
			if (form == null)
				return;

			var isDirectDrag = WindowPositionHelper.IsDirectDrag(e.GetSourceEventArgs());
			if (isDirectDrag && e.GetOffset() != Vector.Zero)
				form.MoveBy(form.VectorToScreen(e.GetOffset()));

			if (!isDirectDrag) {
				var dockHost = this.DockHost;
				var offset = dockHost != null ? dockHost.GetDragOffset() : (Vector?)null;
				if (offset.HasValue) {
					var translation = offset.GetValueOrDefault();
					if (translation != Vector.Zero) {
						this.DockHost.SetDragOffset(Vector.Zero);
						form.MoveBy(form.VectorToScreen(-translation));
					}
				}
			}

			if (!form.IsActive)
				this.ApplyState(false, true, false);

			form.BeginPointerDrag(e.GetSourceEventArgs(), e.GetScreenPoint());
		}

		/// <summary>
		/// Updates the size constraints of the window from the dock host.
		/// </summary>
		protected override void ApplyHostClosed() {
			if (!this.IsSizeSynced())
				return;

			var dockHost = this.DockHost;
			if (dockHost == null)
				return;

			var form = this.GetChromedWindow();
			if (form == null)
				return;

			var borderThickness = form.BorderThickness;
			var minTitleBarHeight = dockHost.LayoutKind == DockLayoutKind.Single ? 0d : form.TitleBarMinHeight;
			var minSize = dockHost.GetMinimumContentSize();
			var maxSize = dockHost.GetMaximumContentSize();
			var padding = dockHost.Padding;

			form.MinWidth = Math.Max(136, borderThickness.Left + padding.Left + minSize.Width + padding.Right + borderThickness.Right);
			form.MinHeight = Math.Max(50, borderThickness.Top + minTitleBarHeight + padding.Top + minSize.Height + padding.Bottom + borderThickness.Bottom);
			form.MaxWidth = Math.Max(form.MinWidth, borderThickness.Left + padding.Left + maxSize.Width + padding.Right + borderThickness.Right);
			form.MaxHeight = Math.Max(form.MinHeight, borderThickness.Top + minTitleBarHeight + padding.Top + maxSize.Height + padding.Bottom + borderThickness.Bottom);
		}

		/// <summary>
		/// Snaps the window to the working area of its screen.
		/// </summary>
		protected override void GetFloatingHost() {
			var form = this.GetChromedWindow();
			if (form == null)
				return;

			var site = this.DockSite;
			if (site == null)
				return;

			Screen? screen;
			if (!form.IsLoaded)
				screen = form.Screens.ScreenFromBounds(new PixelRect(form.Position, form.SizeToScreen(new Size(form.Width, form.Height))));
			else
				screen = form.Screens.ScreenFromWindow(form);

			if (screen == null)
				return;

			var threshold = site.FloatingWindowSnapToScreenThreshold * screen.Scaling;
			var windowBounds = new PixelRect(form.Position, form.SizeToScreen(new Size(form.Width, form.Height)));
			var bounds = PixelRect.FromRect(DockHostAdapter.ClampToBounds(windowBounds.ToRect(1), screen.WorkingArea.ToRect(1), threshold), 1);
			form.MoveTo(bounds.Position);
		}

		/// <summary>
		/// Called when the drag controller preview ends.
		/// </summary>
		protected virtual void OnSiteChanged() {
		}

		/// <summary>
		/// Called when the chromed window changes.
		/// </summary>
		/// <param name="oldValue">The old window.</param>
		/// <param name="newValue">The new window.</param>
		protected virtual void OnChromedWindowChanged(Window? oldValue, Window? newValue) {
		}

		/// <summary>
		/// Called when the window has been closed.
		/// </summary>
		protected virtual void OnHostClosed() {
		}

		/// <summary>
		/// Called when the form has been loaded.
		/// </summary>
		protected virtual void OnWindowLoaded() {
		}

		/// <summary>
		/// Called when the window state has changed.
		/// </summary>
		protected virtual void OnWindowStateChanged() {
		}

		/// <summary>
		/// Called when the host has been attached.
		/// </summary>
		protected virtual void OnHostAttached() {
		}

#endregion

#region Internal Methods

		/// <summary>
		/// Returns the <see cref="ChromedWindow"/> used to represent the floating window.
		/// </summary>
		/// <returns>The <see cref="ChromedWindow"/> used to represent the floating window.</returns>
		internal ChromedWindow? GetChromedWindow() => _form;

		/// <summary>
		/// Sets the form.
		/// </summary>
		internal void SetChromedWindow(ChromedWindow? value) {
			if (_form == value)
				return;

			var oldValue = _form;
			_form = value;

			// Unwire events
			if (oldValue is not null) {
				oldValue.Closed -= this.Form_Closed;
				oldValue.Closing -= this.Form_Closing;
				oldValue.Loaded -= this.Form_Loaded;
				oldValue.PositionChanged -= this.Form_PositionChanged;
				oldValue.SizeChanged -= this.Form_SizeChanged;
				oldValue.RemoveLayoutChangedHandler(new EventHandler(this.Form_StateChanged));

				oldValue.ClearValue(Window.IconProperty);
				oldValue.ClearValue(Window.TitleProperty);
				oldValue.ClearValue(Visual.FlowDirectionProperty);
			}

			// Wire events and bind properties
			if (_form is not null) {
				_form.Closed += this.Form_Closed;
				_form.Closing += this.Form_Closing;
				_form.Loaded += this.Form_Loaded;
				_form.PositionChanged += this.Form_PositionChanged;
				_form.SizeChanged += this.Form_SizeChanged;
				_form.AddLayoutChangedHandler(new EventHandler(this.Form_StateChanged));

				var dockHost = this.DockHost;
				if (dockHost is not null) {
					_form.BindToProperty(Window.IconProperty, dockHost, DockHost.IconProperty, Avalonia.Data.BindingMode.OneWay, new WindowIconConverter(), dockHost.IconTemplate);
					_form.BindToProperty(Window.TitleProperty, dockHost, DockHost.TitleProperty, Avalonia.Data.BindingMode.OneWay);

					var site = this.DockSite;
					if (site is not null)
						_form.BindToProperty(Visual.FlowDirectionProperty, site, Visual.FlowDirectionProperty, Avalonia.Data.BindingMode.OneWay);
				}
			}

			this.OnChromedWindowChanged(oldValue, _form);
		}

#endregion

#region Public Methods

		/// <summary>
		/// Refreshes the docking state through the dock site.
		/// </summary>
		public override void Refresh() {
			var site = this.DockSite;
			if (site != null)
				site.HandleDrop(this, false, null);
		}

		/// <summary>
		/// Returns whether the window size is synchronized with the dock host.
		/// </summary>
		/// <returns><c>true</c> if the size is synchronized; otherwise, <c>false</c>.</returns>
		public bool IsSizeSynced() => _isSizeSynced;

		/// <summary>
		/// Sets whether the window size is synchronized with the dock host.
		/// </summary>
		/// <param name="value">Whether the size is synchronized.</param>
		public void SetSizeSynced(bool value) => _isSizeSynced = value;

		/// <summary>
		/// Closes the dock host when it is in a detached window.
		/// </summary>
		public void CloseHost() {
			var dockHost = this.DockHost;
			if (dockHost == null)
				return;

			if (!dockHost.HasDeferredContent())
				return;

			dockHost.SetDeferredContent(null);
			dockHost.DeferredContentFactory = null;

			// Close it!
			dockHost.Close(true);
		}

		/// <summary>
		/// Gets the window's position in screen coordinates.
		/// </summary>
		/// <returns>The position in screen coordinates.</returns>
		public PixelPoint GetWindowPosition() {
			var window = this.GetChromedWindow();
			if (window == null)
				return PixelPoint.Origin;

			return window.Position;
		}

		/// <summary>
		/// Moves the window to the specified position in screen coordinates.
		/// </summary>
		public void SetWindowPosition(PixelPoint value) => this.GetChromedWindow()?.MoveTo(value);

#endregion
	}
}
