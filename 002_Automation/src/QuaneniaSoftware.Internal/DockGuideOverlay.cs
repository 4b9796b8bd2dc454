/*
 * Draws the docking guides and drop previews over a target dock host while a dock host is dragged
 * across it. OnDragOver is the entry point: it hit tests the visible guides, or else searches the
 * host's nodes under the pointer. From that search it sets HoveredTarget, which configures and
 * centres the guide cross through ShowDockGuides. It then sets ActiveGuideTarget, which selects
 * the chosen guide and draws a preview through UpdateDockPreview, the Handle helpers and the
 * static rectangle and geometry builders. The previews and cross live on one canvas, the four
 * outer guides sit beside it in the grid, and the outer guides are faded in once when the overlay
 * first loads. The CODE_ANALYSIS symbol makes the compiler keep the SuppressMessage attributes
 * used below.
 */
#define CODE_ANALYSIS

using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Represents a guide host used for drag/drop operations.
    /// </summary>
    internal class DockGuideOverlay : Grid
    {

		#region Fields
		
		/// <summary>
		/// Runs only the overlay's own opacity animation in AnimateOpacity; guides and previews are
		/// animated through ControlAnimator instead.
		/// </summary>
		private readonly SyncGate animationHelper;
		/// <summary>
		/// Set at the end of the first Loaded handler run, so a later Loaded does not show the
		/// outer guides again.
		/// </summary>
		private bool outerGuidesInitialized;
		/// <summary>
		/// Gates the attach kind in ShowDockGuides and the attach-by-tab-strip path in OnDragOver.
		/// </summary>
		private readonly bool allowAttach;
		/// <summary>
		/// When false, inner guides are withheld over ContentNode and DockHostLayout targets, but
		/// not over other targets.
		/// </summary>
		private readonly bool allowContainerInnerDock;
		/// <summary>
		/// Gates both the outer guides at load and the outer and inner kinds in ShowDockGuides.
		/// </summary>
		private readonly bool allowSideDock;
		/// <summary>
		/// Upper bound for the thickness of edge and split previews; GetDockRect and
		/// GetSplitPreviewRect also cap it at half the available space.
		/// </summary>
		private readonly Size dockPreviewSize;
		private readonly DockHost draggedDockHost;
		/// <summary>
		/// The dragged host's content, when it is a guide host; OnDragOver uses it so a window is
		/// never offered as a target over itself.
		/// </summary>
		private readonly IDockGuideHost? draggedContainer;
		/// <summary>
		/// Holds the previews and the cross. Their Canvas.Left and Top values are computed in
		/// coordinates relative to the target dock host.
		/// </summary>
		private readonly Canvas dockPreviewCanvas;
		/// <summary>
		/// Backing field for HoveredTarget; ShowDockGuides reads it directly.
		/// </summary>
		private IDockGuideHost? hoveredTarget;
		/// <summary>
		/// Backing field for ActiveGuideTarget; null means no preview is shown.
		/// </summary>
		private DockGuideKey? activeGuideTarget;
		private readonly DockGuideCross dockGuideCross;
		private readonly DockGuideOuterBottom dockGuideOuterBottom;
		private readonly DockGuideOuterLeft dockGuideOuterLeft;
		private readonly DockGuideOuterRight dockGuideOuterRight;
		private readonly DockGuideOuterTop dockGuideOuterTop;
		/// <summary>
		/// The two previews swap roles in DockPreviews_Show, so one can fade out while the other
		/// shows the new shape.
		/// </summary>
		private DockPreview activeDockPreview;
		private DockPreview alternateDockPreview;
		private readonly DockHost targetDockHost;

		#endregion

		#region Nested Types

		/// <summary>
		/// Specifies the kinds of animation used when showing or hiding guides and previews.
		/// </summary>
		[Flags]
		private enum DockGuideAnimationKinds {
			/// <summary>
			/// None makes AnimateControl use the instant duration, whatever the other arguments
			/// are.
			/// </summary>
			None = 0,
			Fade = 1,
			Zoom = 2,
			FadeAndZoom = Fade | Zoom,
		}

		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DockGuideOverlay"/> class.
		/// </summary>
		/// <param name="draggedDockHost">The <see cref="DockHost"/> being dragged.</param>
		/// <param name="targetDockHost">The <see cref="DockHost"/> over which the drag occurs.</param>
		/// <param name="dockPreviewSize">A <see cref="Size"/> that defines the size of the dock preview.</param>
		/// <param name="allowSideDock">A value indicating whether side docking guides are allowed.</param>
		/// <param name="allowAttach">A value indicating whether attaching to a tab group is allowed.</param>
		/// <param name="allowContainerInnerDock">A value indicating whether inner guides are allowed over containers.</param>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="draggedDockHost" /> is <see langword="null" />.</para>
		/// <para>-or-</para>
		/// <para><paramref name="targetDockHost" /> is <see langword="null" />.</para>
		/// </exception>
		public DockGuideOverlay(DockHost draggedDockHost, DockHost targetDockHost, Size dockPreviewSize, bool allowSideDock, bool allowAttach, bool allowContainerInnerDock) {
			this.animationHelper = new SyncGate();
			this.draggedDockHost = draggedDockHost ?? throw new ArgumentNullException(nameof(draggedDockHost));
			this.targetDockHost = targetDockHost ?? throw new ArgumentNullException(nameof(targetDockHost));
			this.dockPreviewSize = dockPreviewSize;
			this.allowSideDock = allowSideDock;
			this.allowAttach = allowAttach;
			this.allowContainerInnerDock = allowContainerInnerDock;
			// Is null when the content is not an IDockGuideHost; the self-target checks in
			// OnDragOver are then skipped.
			this.draggedContainer = draggedDockHost.GetDeferredContent() as IDockGuideHost;

			// Create the container for the dock previews and guides
			dockPreviewCanvas = new Canvas();
			// Added to the grid before the outer guides, so those guides, added later, render
			// above the previews and the cross.
			Children.Add(dockPreviewCanvas);

			// Create the dock preview controls
			activeDockPreview = new DockPreview() {
				IsHitTestVisible = false,
				Opacity = 0,
				RenderTransform = new ScaleTransform(),
				RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative),
			};
			// Configured exactly like the first preview, so swapping the two changes nothing but
			// which one is drawn on.
			alternateDockPreview = new DockPreview() {
				IsHitTestVisible = false,
				Opacity = 0,
				RenderTransform = new ScaleTransform(),
				RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative),
			};
			// Previews are added before the cross, so the cross draws on top of any preview.
			dockPreviewCanvas.Children.Add(activeDockPreview);
			dockPreviewCanvas.Children.Add(alternateDockPreview);

			// Create the guide cross
			dockGuideCross = new DockGuideCross() {
				Opacity = 0d,
				RenderTransform = new ScaleTransform(),
				RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative),
			};
			dockPreviewCanvas.Children.Add(dockGuideCross);

			// Each outer guide starts invisible and transparent. Only the Loaded handler below
			// makes one visible, so IsGuideVisible skips the rest during hit testing.
			dockGuideOuterLeft = new DockGuideOuterLeft() {
				Target = targetDockHost,
				Opacity = 0,
				IsVisible = false,
				RenderTransform = new ScaleTransform(),
				RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative),
			};
			Children.Add(dockGuideOuterLeft);

			dockGuideOuterTop = new DockGuideOuterTop() {
				Target = targetDockHost,
				Opacity = 0,
				IsVisible = false,
				RenderTransform = new ScaleTransform(),
				RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative),
			};
			Children.Add(dockGuideOuterTop);

			dockGuideOuterRight = new DockGuideOuterRight() {
				Target = targetDockHost,
				Opacity = 0,
				IsVisible = false,
				RenderTransform = new ScaleTransform(),
				RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative),
			};
			Children.Add(dockGuideOuterRight);

			dockGuideOuterBottom = new DockGuideOuterBottom() {
				Target = targetDockHost,
				Opacity = 0,
				IsVisible = false,
				RenderTransform = new ScaleTransform(),
				RenderTransformOrigin = new RelativePoint(new Point(0.5, 0.5), RelativeUnit.Relative),
			};
			Children.Add(dockGuideOuterBottom);

			// Outer guides are offered only for these layout kinds; for any other kind no Loaded
			// handler is attached and they stay hidden.
			switch (targetDockHost.LayoutKind) {
				case DockLayoutKind.Primary:
				case DockLayoutKind.Split:
				case DockLayoutKind.Tabbed:
				case DockLayoutKind.Mdi: {
					// The handler stays attached, so the flag check is what stops it running
					// twice.
					Loaded += (sender, e) => {
						if (outerGuidesInitialized)
							return;

						IDockGuideHost target = targetDockHost;
						// Outer guides need side docking allowed, a target with guides, and the
						// target's consent for the dragged host.
						if (allowSideDock && target.HasDockGuides && target.SupportsOuterSideDock(draggedDockHost)) {
							var dockGuideKinds = DockGuideKinds.Outer;
							var dockSite = target.DockSite;
							// The dock site can rewrite the offered kinds. Without a dock site,
							// the default Outer kinds are kept.
							if (draggedDockHost != null && dockSite != null)
								dockGuideKinds = dockSite.RaiseWindowsDragOver(draggedDockHost, target, dockGuideKinds);

							// Each side is tested separately. If the returned kinds include only
							// OuterLeft and OuterRight, those two fade in and top and bottom stay
							// hidden.
							if (dockGuideKinds.HasFlag(DockGuideKinds.OuterLeft)) {
								dockGuideOuterLeft.IsVisible = true;
								AnimateControl(dockGuideOuterLeft, false, DockGuideAnimationKinds.Fade, 0d, 1d, false);
							}
							if (dockGuideKinds.HasFlag(DockGuideKinds.OuterTop)) {
								dockGuideOuterTop.IsVisible = true;
								AnimateControl(dockGuideOuterTop, false, DockGuideAnimationKinds.Fade, 0d, 1d, false);
							}
							if (dockGuideKinds.HasFlag(DockGuideKinds.OuterRight)) {
								dockGuideOuterRight.IsVisible = true;
								AnimateControl(dockGuideOuterRight, false, DockGuideAnimationKinds.Fade, 0d, 1d, false);
							}
							if (dockGuideKinds.HasFlag(DockGuideKinds.OuterBottom)) {
								dockGuideOuterBottom.IsVisible = true;
								AnimateControl(dockGuideOuterBottom, false, DockGuideAnimationKinds.Fade, 0d, 1d, false);
							}
						}

						// Set even when no guide was shown, so later Loaded events change nothing.
						outerGuidesInitialized = true;
					};
					break;
				}
			}
		}

		#endregion

        /// <summary>
        /// Animates the opacity of the overlay to the specified visibility state.
        /// </summary>
        internal void AnimateOpacity(bool isVisible) {
            // Starts from the current Opacity rather than a fixed value, so reversing the fade
            // partway through does not jump. Showing uses the enter duration and easing, hiding
            // uses the exit ones.
            this.animationHelper.RunAsync(
                this,
                new SetterList<Setter>(new Setter(OpacityProperty, Opacity)),
                new SetterList<Setter>(new Setter(OpacityProperty, isVisible ? 1d : 0d)),
                isVisible ? AnimationSettings.Instance.StandardEnterDuration : AnimationSettings.Instance.StandardExitDuration,
                isVisible ? AnimationSettings.Instance.StandardEnterEasing : AnimationSettings.Instance.StandardExitEasing,
                null);
        }

        /// <summary>
        /// Animates a control.
        /// </summary>
        /// <param name="control">A <see cref="Control"/>.</param>
        /// <param name="isHiding">
        /// <see langword="true" /> if the control is being hidden; otherwise, <see langword="false" />.
        /// </param>
        /// <param name="animationKind">The type of animation to use.</param>
        /// <param name="fromOpacity">The opacity at which the animation starts.</param>
        /// <param name="toOpacity">The opacity at which the animation ends.</param>
        /// <param name="instant">A value indicating whether to force an instant transition.</param>
        /// <exception cref="ArgumentNullException"><paramref name="control" /> is <see langword="null" />.</exception>
        private void AnimateControl(Control control, bool isHiding, DockGuideAnimationKinds animationKind, double fromOpacity, double toOpacity, bool instant = false) {
            if (control == null) throw new ArgumentNullException(nameof(control));

            // Showing grows from 0.92 to 1 and hiding shrinks from 1 to 0.92. These scales are
            // passed along together with the Zoom flag.
            double startScaleXY = isHiding ? 1 : 0.92;
            double endScaleXY = isHiding ? 0.92 : 1;

            bool shouldFade = animationKind.HasFlag(DockGuideAnimationKinds.Fade);
            bool shouldZoom = animationKind.HasFlag(DockGuideAnimationKinds.Zoom);

            // The transition is instant when forced, when there is no dock site, when the site
            // turns guide animation off, or when the kind is None.
            var dockSite = this.TargetDockHost()?.DockSite;
            var instantAnimation = instant
                || dockSite == null
                || !dockSite.IsDockGuideAnimationEnabled
                || animationKind == DockGuideAnimationKinds.None;
            // For a non-instant hide the exit duration is used; for a non-instant show the enter
            // duration is used.
            var duration = instantAnimation
                ? AnimationSettings.Instance.InstantDuration
                : (isHiding
                    ? AnimationSettings.Instance.StandardExitDuration
                    : AnimationSettings.Instance.StandardEnterDuration);

            // Both flags and both ranges are always passed; the fade and zoom flags decide which
            // ranges are meant to apply.
            ControlAnimator.StartAnimation(
                control,
                duration,
                shouldFade,
                shouldZoom,
                fromOpacity,
                toOpacity,
                startScaleXY,
                endScaleXY);
        }

        /// <summary>
        /// Creates the preview shape geometry for the specified dock position.
        /// </summary>
        private static Geometry CreatePreviewShapeGeometry(Rect rect, Dock dock, double longSize) {
			// shortSize is the length of the tab cut along the strip: up to 30 along a vertical
			// strip (Left or Right), or up to 70 along a horizontal one, never more than half the
			// rect. For a 400 by 300 rect with Dock.Top, shortSize is min(70, 200) = 70.
			double shortSize = dock == Dock.Left || dock == Dock.Right
				? Math.Min(30d, rect.Height / 2d)
				: Math.Min(70d, rect.Width / 2d);
			// longSize is the strip thickness. The tab shape is used only if the rect extends more
			// than 5 beyond it across the strip. For example, a 28-high rect with a 24 strip
			// leaves 4, so a plain rectangle is returned.
			bool shouldSplit = (dock == Dock.Left || dock == Dock.Right)
				? rect.Width - longSize > 5d
				: rect.Height - longSize > 5d;

			if (!shouldSplit)
				return new RectangleGeometry { Rect = rect };

            switch (dock) {
                //------------------------------------------------------
                case Dock.Left:
                    // The outline runs (L,T), (R,T), (R,B), (L+long,B), (L+long,T+short),
                    // (L,T+short). That is the body right of the strip plus a tab at the strip's
                    // top.
                    return new PathGeometry() {
                        Figures = new PathFigures() {
                            new PathFigure() {
                                IsClosed = true,
                                StartPoint = new Point(rect.Left, rect.Top), Segments = new PathSegments() {
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Top),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Bottom),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left + longSize, rect.Bottom),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left + longSize, rect.Top + shortSize),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left, rect.Top + shortSize),
                                    },
                                },
                            },
                        },
                    };

                //------------------------------------------------------
                case Dock.Top:
                    // The outline runs (L,T), (L+short,T), (L+short,T+long), (R,T+long), (R,B),
                    // (L,B). That is a tab at the left of the strip plus the body below it.
                    return new PathGeometry() {
                        Figures = new PathFigures() {
                            new PathFigure() {
                                IsClosed = true,
                                StartPoint = new Point(rect.Left, rect.Top), Segments = new PathSegments() {
                                    new LineSegment() {
                                        Point = new Point(rect.Left + shortSize, rect.Top),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left +  shortSize, rect.Top + longSize),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Top +  longSize),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Bottom),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left, rect.Bottom),
                                    },
                                },
                            },
                        },
                    };

                //------------------------------------------------------
                case Dock.Right:
                    // Mirror of the Left case: a tab at the top of the right-hand strip, with the
                    // body to its left.
                    return new PathGeometry() {
                        Figures = new PathFigures() {
                            new PathFigure() {
                                IsClosed = true,
                                StartPoint = new Point(rect.Left, rect.Top), Segments = new PathSegments() {
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Top),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Top + shortSize),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Right - longSize, rect.Top +  shortSize),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Right - longSize, rect.Bottom),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left, rect.Bottom),
                                    },
                                },
                            },
                        },
                    };

                //------------------------------------------------------
                case Dock.Bottom:
                // Any Dock value other than the three above is drawn as a bottom strip. The tab
                // sits at the strip's left, with the body above it.
                default:
                    return new PathGeometry() {
                        Figures = new PathFigures() {
                            new PathFigure() {
                                IsClosed = true,
                                StartPoint = new Point(rect.Left, rect.Top), Segments = new PathSegments() {
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Top),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Right, rect.Bottom - longSize),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left +  shortSize, rect.Bottom -  longSize),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left +  shortSize, rect.Bottom),
                                    },
                                    new LineSegment() {
                                        Point = new Point(rect.Left, rect.Bottom),
                                    },
                                },
                            },
                        },
                    };
            }
        }

		/// <summary>
		/// Returns a <see cref="Rect" /> that has been adjusted based on the current preview size.
		/// </summary>
		/// <param name="rectIn">The original rect.</param>
		private Rect AdjustForPreviewSize(Rect rectIn) {
			// Uses the active preview's left border thickness for all four sides; the two previews
			// are configured alike.
			var dockPreview = this.activeDockPreview;
			var previewHalf = (dockPreview == null) ? 0 : dockPreview.BorderThickness.Left;
			
			// Moves in by half the thickness and shrinks by the whole thickness, clamping at zero.
			// With thickness 2, the rect (0,0,100,50) becomes (1,1,98,48).
			return new Rect(rectIn.X + previewHalf / 2, rectIn.Y + previewHalf / 2, Math.Max(0, rectIn.Width - previewHalf), Math.Max(0, rectIn.Height - previewHalf));
		}

		/// <summary>
		/// Hides dock preview shapes.
		/// </summary>
		private void DockPreviews_Hide() => this.DockPreviews_Show(0, 0, null);

		/// <summary>
		/// Shows dock preview shapes.
		/// </summary>
		/// <param name="left">The x-coordinate of the top-left corner of the dock preview.</param>
		/// <param name="top">The y-coordinate of the top-left corner of the dock preview.</param>
		/// <param name="dockPreviewShapeGeometry">The geometry of the dock preview shape, or <see langword="null" /> to hide it.</param>
		private void DockPreviews_Show(double left, double top, Geometry? dockPreviewShapeGeometry) {
			// Both fields are set in the constructor, so this guard passes after construction.
			if (this.activeDockPreview != null && this.alternateDockPreview != null) {
				// A visible preview is never redrawn in place. It is faded out and the roles swap.
				// When a new shape follows, the fade runs from 0 to 0, so the old shape drops out
				// at once. When hiding, it fades from the 0.4 display level.
				if (this.activeDockPreview.Opacity > 0) {
					// Hide the current preview and swap to the other one
					this.AnimateControl(this.activeDockPreview, true, DockGuideAnimationKinds.FadeAndZoom, (dockPreviewShapeGeometry != null) ? 0d : 0.4d, 0d, false);
					var swapDockPreview = this.activeDockPreview;
					this.activeDockPreview = this.alternateDockPreview;
					this.alternateDockPreview = swapDockPreview;
				}

				// The newly active preview is positioned and given its shape while transparent. A
				// null geometry leaves it hidden.
				Canvas.SetLeft(this.activeDockPreview, left);
				Canvas.SetTop(this.activeDockPreview, top);
				this.activeDockPreview.Geometry = dockPreviewShapeGeometry;
				// Shown previews settle at opacity 0.4, the level the fade-out above starts from.
				if (dockPreviewShapeGeometry != null)
					this.AnimateControl(this.activeDockPreview, false, DockGuideAnimationKinds.FadeAndZoom, 0d, 0.4d, false);
			}
		}

		/// <summary>
		/// Shows the dock preview for the active guide target.
		/// </summary>
		/// <returns><see langword="true" /> if a dock preview was shown; otherwise, <see langword="false" />.</returns>
		private bool UpdateDockPreview() {
			// A false result makes the ActiveGuideTarget setter hide the previews.
			var target = this.ActiveGuideTarget?.GetTarget();
			if (target == null)
				return false;

			// ActiveGuideTarget is non-null here, because its target was found above.
			var dock = this.ActiveGuideTarget!.GetDock();
			if (!dock.HasValue)
				return (target is Control control) && this.HandleOverTab(control);

			// A side guide of the target host itself docks at the host's outer edge; other known
			// targets get a split preview beside them.
			if (ReferenceEquals(target, this.TargetDockHost()))
				return this.HandleOverOuterEdgePosition(dock.Value);
			if (target is DockHostLayout)
				return this.HandleOverOuterSidePosition(target as Control, dock.Value);
			if (target is TabbedContainer)
				return this.HandleOverOuterSidePosition(target as Control, dock.Value);
			if (target is Workspace workspace)
				return this.HandleOverOuterSidePosition(workspace, dock.Value);

			return false;
		}

		/// <summary>
		/// Shows the dock preview for an outer edge of the target host.
		/// </summary>
		/// <param name="dock">The <see cref="Dock" /> position to use.</param>
		/// <returns><see langword="true" /> if a dock preview was shown; otherwise, <see langword="false" />.</returns>
		private bool HandleOverOuterEdgePosition(Dock dock) {
			// Returns false when the host has no layout root to measure against.
			if (this.TargetDockHost()?.GetLayoutRoot() == null)
				return false;

			// The rect is in host coordinates. The preview is placed at its corner and its
			// geometry starts at (0,0), so the shape is local to the preview.
			var resultRect = GetDockRect(this.TargetDockHost(), dock, dockPreviewSize);
			this.DockPreviews_Show(resultRect.X, resultRect.Y, new RectangleGeometry {
				Rect = this.AdjustForPreviewSize(new Rect(0, 0, resultRect.Width, resultRect.Height)),
			});
			return true;
		}

		/// <summary>
		/// Shows the dock preview for a side of a dock target.
		/// </summary>
		/// <param name="control">The dock target <see cref="Control" /> over which the cursor is moving.</param>
		/// <param name="dock">The <see cref="Dock" /> position to use.</param>
		/// <returns><see langword="true" /> if a dock preview was shown; otherwise, <see langword="false" />.</returns>
		private bool HandleOverOuterSidePosition(Control? control, Dock dock) {
			var dockHost = this.TargetDockHost();
			if (dockHost == null || control == null)
				return false;

			// The split rect is in host coordinates as well, and its geometry is likewise drawn
			// from the preview's own origin.
			var resultRect = GetSplitPreviewRect(dockHost, control, dock, this.dockPreviewSize);
			this.DockPreviews_Show(resultRect.X, resultRect.Y, new RectangleGeometry {
				Rect = this.AdjustForPreviewSize(new Rect(0, 0, resultRect.Width, resultRect.Height)),
			});
			return true;
		}

		/// <summary>
		/// Shows the dock preview for attaching to a dock target.
		/// </summary>
		/// <param name="control">The dock target <see cref="Control" /> over which the cursor is moving.</param>
		/// <returns><see langword="true" /> if a dock preview was shown; otherwise, <see langword="false" />.</returns>
		private bool HandleOverTab(Control control) {
			if (control == null)
				return false;

			// The control's corner in host coordinates; if translation fails, (0,0) is used.
			var controlPosition = control.TranslatePoint(new Point(), this.TargetDockHost()) ?? new Point();
			var controlBounds = new Rect(controlPosition, control.Bounds.Size);
			var rect = this.AdjustForPreviewSize(new Rect(new Point(), controlBounds.Size));

			Geometry? geometry = null;
			if (control is TabbedContainer tabbedContainer) {
				// Show a preview of where the tab will go
				var stripSize = tabbedContainer.GetSizeAscent(tabbedContainer.TabPanelSize);
				if (Math.Round(stripSize, 2) == 0) stripSize = 20;
				// Can still return a plain rectangle when the control is too thin across its
				// strip.
				geometry = CreatePreviewShapeGeometry(rect, tabbedContainer.TabStripPlacement, stripSize);
			}
			// Only controls other than TabbedContainer reach here with no geometry; they get a
			// full rectangle.
			if (geometry == null)
				geometry = new RectangleGeometry { Rect = rect };

			this.DockPreviews_Show(controlBounds.X, controlBounds.Y, geometry);

			return true;
		}

		/// <summary>
		/// Returns whether a dock guide is visible and may be hit tested.
		/// </summary>
		private static bool IsGuideVisible(DockGuideBase dockGuide) {
			// A guide must be visible with opacity above zero.
			if (!dockGuide.IsVisible || !(dockGuide.Opacity > 0d))
				return false;

			// A guide inside the cross counts only while the cross itself is visible and not faded
			// out, because the cross can be transparent while its child guides keep their own
			// opacity.
			var parentCross = dockGuide.FindAncestorOfType<DockGuideCross>(false);
			if (parentCross == null)
				return true;

			return parentCross.IsVisible && parentCross.Opacity > 0d;
		}

		/// <summary>
		/// Called when the pointer is dragged over the overlay.
		/// </summary>
		/// <param name="point">The position of the pointer.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public void OnDragOver(Point point) {
			DockGuideBase? dockGuideUnderMouse = null;
			// Without a top level, no guide hit test is made and the node search below is used.
			if (TopLevel.GetTopLevel(this) != null) {
				// The first visible guide, in visual descendant order, whose bounds contain the
				// point wins.
				foreach (var dockGuide in this.GetVisualDescendants().OfType<DockGuideBase>().Where(IsGuideVisible)) {
					if (dockGuide == null) continue;
					// Guide bounds are rebuilt in overlay coordinates to compare them with the
					// pointer; guides whose position cannot be translated are skipped.
					var translated = dockGuide.TranslatePoint(new Point(), this);
					if (translated.HasValue) {
						var rect = new Rect(translated.Value, dockGuide.Bounds.Size);
						if (rect.Contains(point)) {
							dockGuideUnderMouse = dockGuide;
							break;
						}
					}
				}
			}

			DockGuideKey? result = null;
			if (dockGuideUnderMouse != null) {
				// The guide tests the point in its own coordinates. If translation fails, the raw
				// point is used. HoveredTarget is left unchanged here, so the cross stays put
				// while the pointer is over it.
				var guidePoint = this.TranslatePoint(point, dockGuideUnderMouse) ?? point;
				result = dockGuideUnderMouse.HitTest(guidePoint);
			} else {
				// With no guide under the pointer, the hovered node decides which guides the cross
				// shows.
				var target = NodeSearch.HitTestDockHost(this.TargetDockHost(), point);
				if (target != null && this.draggedContainer != null) {
					// The dragged content itself is never a target.
					if (target == this.draggedContainer) {
						target = null;
					} else if (this.draggedContainer is DockingWindow dockingWindow &&
						ReferenceEquals(target, dockingWindow.ParentContainer) &&
						dockingWindow.ParentContainer.WindowsCore.Count == 1) {
						// The only window in its container can't be docked over itself
						target = null;
					}
				}
				// The hover is updated before the attach check, so the cross reflects this node
				// even if no attach key follows.
				this.HoveredTarget = target;

				// Besides the cross, hovering a tabbed container's title bar or tab strip offers
				// attach directly, subject to the same flags and dock site consent as the Center
				// guide.
				if (this.allowAttach && target is TabbedContainer tabbedContainer &&
					((IDockGuideHost)tabbedContainer).HasDockGuides &&
					((IDockGuideHost)tabbedContainer).SupportsAttach(this.draggedDockHost)) {
					var dockGuideKinds = DockGuideKinds.Center;
					if (this.draggedDockHost != null) {
						var dockSite = ((IDockTarget)tabbedContainer).DockSite;
						if (dockSite != null)
							dockGuideKinds = dockSite.RaiseWindowsDragOver(this.draggedDockHost, tabbedContainer, dockGuideKinds);
					}

					if (dockGuideKinds.HasFlag(DockGuideKinds.Center) && tabbedContainer is Control tabbedControl) {
						// The pointer is converted from host coordinates into the container's own
						// coordinates for its title bar and tab strip tests.
						var containerPoint = this.TargetDockHost().TranslatePoint(point, tabbedControl) ?? point;
						if (tabbedContainer.IsOverTitleBar(containerPoint) || tabbedContainer.IsOverTabStrip(containerPoint))
							result = new DockGuideKey(null, tabbedContainer, null);
					}
				}
			}

			// Assigned on every drag event. The setter ignores equal keys, so the preview changes
			// only when the key does.
			this.ActiveGuideTarget = result;
		}

		/// <summary>
		/// Updates the dock guides for the hovered target.
		/// </summary>
		/// <returns><see langword="true" /> if any dock guides are shown; otherwise, <see langword="false" />.</returns>
		private bool ShowDockGuides() {
			// Stays None when nothing with guides is hovered. The cross is then configured with
			// null targets and false is returned.
			var dockGuideKinds = DockGuideKinds.None;
			bool hasOuter, hasInner, hasCenter;
			if (this.hoveredTarget?.HasDockGuides == true) {
				// ContentNode and DockHostLayout count as containers. Inner guides over them need
				// allowContainerInnerDock as well as allowSideDock, while other targets need only
				// allowSideDock.
				var isContainer = this.hoveredTarget is ContentNode || this.hoveredTarget is DockHostLayout;
				if (this.allowSideDock && this.hoveredTarget.SupportsOuterSideDock(this.draggedDockHost)) dockGuideKinds |= DockGuideKinds.Outer;
				if ((isContainer && this.allowContainerInnerDock) || !isContainer) {
					if (this.allowSideDock && this.hoveredTarget.SupportsInnerSideDock(this.draggedDockHost)) dockGuideKinds |= DockGuideKinds.Inner;
				}
				if (this.allowAttach && this.hoveredTarget.SupportsAttach(this.draggedDockHost)) dockGuideKinds |= DockGuideKinds.Center;

				var dockSite = this.hoveredTarget.DockSite;
				if (this.draggedDockHost != null && dockSite != null) {
					// The dock site sees the proposed kinds and its result replaces them, so it
					// can add or drop kinds.
					dockGuideKinds = dockSite.RaiseWindowsDragOver(this.draggedDockHost, this.hoveredTarget, dockGuideKinds);
				}
			}

			hasOuter = dockGuideKinds.HasFlag(DockGuideKinds.Outer);
			hasInner = dockGuideKinds.HasFlag(DockGuideKinds.Inner);
			hasCenter = dockGuideKinds.HasFlag(DockGuideKinds.Center);

			IDockGuideHost? outerTarget = hasOuter ? this.hoveredTarget : null;
			IDockGuideHost? innerTarget = hasInner ? this.hoveredTarget : null;
			IDockGuideHost? centerTarget = hasCenter ? this.hoveredTarget : null;
			// Outer guides over a content node act on its MdiHost. If that is not an
			// IDockGuideHost, the outer target becomes null.
			if (outerTarget is ContentNode contentNode) {
				outerTarget = contentNode.MdiHost as IDockGuideHost;
			}
			this.dockGuideCross.Configure(outerTarget, innerTarget, centerTarget, dockGuideKinds);

			// The flags are already computed, so the non-short-circuit OR only combines them.
			return hasOuter | hasInner | hasCenter;
		}

		/// <summary>
		/// Returns a <see cref="Rect" /> for an outer edge of a <see cref="DockHost" />, relative to the host.
		/// </summary>
		/// <param name="dockHost">The <see cref="DockHost" /> for specifying requested size.</param>
		/// <param name="dock">The <see cref="Dock" /> position to use.</param>
		/// <param name="dockPreviewSize">The configured size to use for outer dock placement.</param>
		public static Rect GetDockRect(DockHost? dockHost, Dock dock, Size dockPreviewSize) {
			// A 200 by 200 rect at the origin is returned when there is no host or layout root, or
			// for any dock value the switch does not handle.
			double x = 0;
			double y = 0;
			double width = 200;
			double height = 200;

			if (dockHost?.GetLayoutRoot() != null) {
				// The layout root's area in host coordinates; if translation fails, (0,0) is used.
				var position = dockHost.GetLayoutRoot().TranslatePoint(new Point(), dockHost) ?? new Point();
				var rect = new Rect(position, dockHost.GetLayoutRoot().Bounds.Size);
				switch (dock) {
					case Dock.Left: {
						x = rect.X;
						y = rect.Y;
						height = rect.Height;
						// The thickness is half the root, capped by the preview size. With a root
						// 800 wide and a preview 300 wide, Left gives width min(400, 300) = 300 at
						// x = 0.
						width = Math.Max(0, Math.Min(rect.Width / 2, dockPreviewSize.Width));
						break;
					}
					case Dock.Right: {
						y = rect.Y;
						height = rect.Height;
						width = Math.Max(0, Math.Min(rect.Width / 2, dockPreviewSize.Width));
						// Continuing that example, Right gives x = 800 - 300 = 500, flush with the
						// right edge. A root only 400 wide would give width 200 and x = 200.
						x = rect.Right - width;
						break;
					}
					case Dock.Top: {
						x = rect.X;
						y = rect.Y;
						width = rect.Width;
						// The vertical cases do the same with heights. With a root 600 high and a
						// preview 250 high, Top gives height 250 at the root's top.
						height = Math.Max(0, Math.Min(rect.Height / 2, dockPreviewSize.Height));
						break;
					}
					case Dock.Bottom: {
						x = rect.X;
						width = rect.Width;
						height = Math.Max(0, Math.Min(rect.Height / 2, dockPreviewSize.Height));
						y = rect.Bottom - height;
						break;
					}
				}
			}

			return new Rect(x, y, width, height);
		}

		/// <summary>
		/// Returns a <see cref="Rect" /> for the area of the control with the specified dock position.
		/// </summary>
		/// <param name="dockHost">The <see cref="DockHost" /> for specifying requested size.</param>
		/// <param name="control">The <see cref="Control" /> for specifying position.</param>
		/// <param name="dock">The <see cref="Dock" /> position to use.</param>
		/// <param name="dockPreviewSize">The configured size to use for outer dock placement.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public static Rect GetSplitPreviewRect(DockHost dockHost, Control? control, Dock dock, Size dockPreviewSize) {
			// With no host or no control, a 200 by 200 rect at the origin is returned.
			double returnX = 0;
			double returnY = 0;
			double returnW = 200;
			double returnH = 200;

			if (dockHost != null &&  control != null) {
				var orientation = (dock == Dock.Left || dock == Dock.Right)
					? Orientation.Horizontal
					: Orientation.Vertical;
				// Only a split container laid out along the dock axis lets the preview straddle a
				// splitter. Any other container leaves the preview flush inside the control.
				var splitContainer = SplitContainer.GetSplitContainerAndHostControl(control)?.Item1;

				var splitContainerSame = splitContainer != null && splitContainer.Orientation == orientation;

				// Judged by its use, Item1 is a slot index compared with 0 and with Item2 minus 1,
				// or -1 when there is no matching split. Item3 is consulted when placing on the
				// leading side and Item4 on the trailing side.
				var paneIndex = splitContainerSame
					? splitContainer!.GetSlotInfo(control)
					: Tuple.Create<int, int, DockedElement, DockedElement>(-1, 0, null, null);

				var outsideParentIndex = paneIndex.Item1;
				var windowContainerCount = paneIndex.Item2;
				var paneContainsWorkspaceA = paneIndex.Item3?.ContainsWorkspace == true;
				var paneContainsWorkspaceB = paneIndex.Item4?.ContainsWorkspace == true;

				// Halves are floored to whole units: a 301-wide control gives 150.
				var controlSizeHalf = new Size(Math.Floor(control.Bounds.Width / 2), Math.Floor(control.Bounds.Height / 2));

				var dockContainerSizeHalf = splitContainerSame
					? new Size(Math.Floor(splitContainer!.Bounds.Width / 2), Math.Floor(splitContainer.Bounds.Height / 2))
					: controlSizeHalf;

				var workspace = dockHost.Workspace;
				// The workspace half adds room only inside a same-axis split; otherwise it is
				// zero.
				var workspaceSizeHalf = splitContainerSame && (workspace != null)
					? new Size(Math.Floor(workspace.Bounds.Width / 2), Math.Floor(workspace.Bounds.Height / 2))
					: default;

				var controlPosition = control.TranslatePoint(default, dockHost) ?? default;
				var controlRect = new Rect(controlPosition, control.Bounds.Size);
				var containerRect = (splitContainer != null)
					? new Rect(splitContainer.TranslatePoint(default, dockHost) ?? default, splitContainer.Bounds.Size)
					: controlRect;

				if (dock == Dock.Left || dock == Dock.Right) {
					// Thickness is the least of the container half, the control half plus
					// workspace half, and the preview size. For control 300, split 1000, workspace
					// 400 and preview 250, that is min(500, min(150 + 200, 250)) = 250.
					returnW = Math.Max(0, Math.Min(
						dockContainerSizeHalf.Width,
						Math.Min(controlSizeHalf.Width + workspaceSizeHalf.Width, dockPreviewSize.Width)));
					// Across the dock axis, the preview spans the control's full extent.
					returnH = controlRect.Height;
				} else {
					returnW = controlRect.Width;
					returnH = Math.Max(0, Math.Min(
						dockContainerSizeHalf.Height,
						Math.Min(controlSizeHalf.Height + workspaceSizeHalf.Height, dockPreviewSize.Height)));
				}

				// Inside a same-axis split, the preview moves toward the neighbouring pane. At the
				// outer slot it stays flush. Next to a pane containing the workspace, it shifts a
				// full thickness plus the splitter. Otherwise it shifts half its thickness,
				// centring it on the boundary. The result is clamped inside the container.
				if (splitContainerSame && (outsideParentIndex != -1)) {
					switch (dock) {
						//------------------------------------------------------
						case Dock.Bottom: {
							returnX = controlRect.X;
							// For Bottom, the last slot stays flush. Otherwise, for control bottom
							// 400 and height 100 with no workspace, y = 400 - 100 + 50 = 350
							// before clamping.
							returnY = Math.Max(containerRect.Y, Math.Min(containerRect.Bottom - returnH,
								controlRect.Bottom - returnH + ((outsideParentIndex >= windowContainerCount - 1)
								? 0d
								: (paneContainsWorkspaceB)
								? dockHost.SplitterSize + returnH
								: Math.Round(returnH / 2d))));
							break;
						}

						//------------------------------------------------------
						case Dock.Left: {
							// For Left, slot 0 stays flush. Otherwise, for control X = 400 and
							// width 250 with no workspace, x = 400 - 125 = 275, clamped between
							// the container's X and its right edge minus 250.
							returnX = Math.Max(containerRect.X, Math.Min(containerRect.Right - returnW,
								controlRect.X - ((outsideParentIndex == 0)
								? 0
								: (paneContainsWorkspaceA)
								? returnW + dockHost.SplitterSize
								: Math.Round(returnW / 2d))));
							returnY = controlRect.Y;
							break;
						}

						//------------------------------------------------------
						case Dock.Right: {
							// Mirror of Left: from the control's right edge, moved right into the
							// next pane unless this is the last slot.
							returnX = Math.Max(containerRect.X, Math.Min(containerRect.Right - returnW,
								controlRect.Right - returnW + ((outsideParentIndex >= windowContainerCount - 1)
								? 0d
								: (paneContainsWorkspaceB)
								? dockHost.SplitterSize + returnW
								: Math.Round(returnW / 2d))));
							returnY = controlRect.Y;
							break;
						}

						//------------------------------------------------------
						default: {
							// The default case handles Top, the mirror of Bottom: from the
							// control's top, moved up into the previous pane unless this is slot
							// 0.
							returnX = controlRect.X;
							returnY = Math.Max(containerRect.Y, Math.Min(containerRect.Bottom - returnH,
								controlRect.Y - ((outsideParentIndex == 0)
								? 0
								: (paneContainsWorkspaceA)
								? returnH + dockHost.SplitterSize
								: Math.Round(returnH / 2d))));
							break;
						}
					}
				} else {
					// Without a same-axis split, the preview sits flush against the docked edge
					// inside the control. Top and Left share the default case.
					switch (dock) {
						//------------------------------------------------------
						case Dock.Bottom: {
							returnX = controlRect.X;
							returnY = controlRect.Bottom - returnH;
							break;
						}

						//------------------------------------------------------
						case Dock.Right: {
							returnX = controlRect.Right - returnW;
							returnY = controlRect.Y;
							break;
						}

						//------------------------------------------------------
						default: {
							returnX = controlRect.X;
							returnY = controlRect.Y;
							break;
						}
					}
				}
			}

			return new Rect(returnX, returnY, returnW, returnH);
		}

		#region Properties

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private IDockGuideHost? HoveredTarget {
			get => this.hoveredTarget;
			set {
				// Re-assigning the same target does nothing, so the cross does not flicker while
				// the pointer stays over one node.
				if (this.hoveredTarget == value) return;
				if (this.hoveredTarget != null) {
					// The old cross fades out. It is made instant when another target follows, so
					// it can be moved at once.
					this.AnimateControl(this.dockGuideCross, true, DockGuideAnimationKinds.Fade, 1d, 0d, value != null);
				}

				this.hoveredTarget = value;
				// Only a Control target reaches ShowDockGuides. Setting null only hides the cross
				// and leaves its configuration as it was.
				if (this.hoveredTarget is Control control && this.ShowDockGuides()) {
					// Center the guide cross over the target
					var center = new Point(Math.Round(control.Bounds.Width / 2d), Math.Round(control.Bounds.Height / 2d));
					center = control.TranslatePoint(center, this.TargetDockHost()) ?? center;

					// Measured so that DesiredSize reflects the new configuration before the
					// layout pass.
					this.dockGuideCross.Measure(new Size(1000d, 1000d));
					// The cross is centred on the target. A centre of (400,300) with a desired
					// size of 112 by 112 gives left 344 and top 244.
					var left = center.X - Math.Round(this.dockGuideCross.DesiredSize.Width / 2d);
					var top = center.Y - Math.Round(this.dockGuideCross.DesiredSize.Height / 2d);
					Canvas.SetLeft(this.dockGuideCross, left);
					Canvas.SetTop(this.dockGuideCross, top);

					this.AnimateControl(this.dockGuideCross, false, DockGuideAnimationKinds.Fade, 0d, 1d, false);
				}
			}
		}

		/// <summary>
		/// Returns the <see cref="DockHost"/> over which the drag occurs.
		/// </summary>
		public DockHost TargetDockHost() => this.targetDockHost;

		/// <summary>
		/// Gets the guide target that is currently active.
		/// </summary>
		public DockGuideKey? ActiveGuideTarget {
			get => this.activeGuideTarget;
			private set {
				// Two null keys count as equal, and non-null keys are compared with Equals. An
				// equal key leaves the selection and preview untouched.
				var isSame = (this.activeGuideTarget == null)
					? value == null
					: value != null && this.activeGuideTarget.Equals(value);
				if (isSame) return;

				// The previous guide is deselected before the field changes, so only one guide is
				// selected at a time.
				if (this.activeGuideTarget?.DockGuide != null) {
					this.activeGuideTarget.DockGuide.IsSelected = false;
				}

				this.activeGuideTarget = value;
				// Clearing the target hides any preview.
				if (this.activeGuideTarget == null) {
					this.DockPreviews_Hide();
					return;
				}

				if (this.activeGuideTarget.DockGuide != null) {
					this.activeGuideTarget.DockGuide.IsSelected = true;
				}

				// A target that yields no preview also hides any preview left from the previous
				// target.
				if (!this.UpdateDockPreview()) {
					this.DockPreviews_Hide();
				}
			}
		}

		#endregion

		#region Automation Peers Support
		/// <summary>
		/// Returns class-specific <see cref="AutomationPeer"/> implementations for the Avalonia automation infrastructure using control-specific peers if they exist or generic peers otherwise.
		/// </summary>
		/// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new DockGuidePanelAutomationPeer(this);
        #endregion
	}
}
