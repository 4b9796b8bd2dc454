/*
 * Draws a dotted grip pattern that fills the control's bounds in its foreground brush. The
 * Foreground property reuses the text foreground property, and changes to that property trigger a
 * re-render. Each time Render runs, it builds a tiling brush from a cached three-dot geometry and
 * paints it over the whole control, drawing nothing when the foreground is null.
 */
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Utils;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Media.Immutable;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
    /////////////////////////////////////////////////////////////////////
    // ToolWindowContainerTitleBarGripper class
    /////////////////////////////////////////////////////////////////////

    public class ToolWindowContainerTitleBarGripper : Decorator
    {
        // Fields
        private GeometryGroup _dotsGeometry = null!;

        // Properties

        public static readonly AttachedProperty<IBrush> ForegroundProperty;

        static ToolWindowContainerTitleBarGripper()
        {
            ForegroundProperty = TextElement.ForegroundProperty.AddOwner<ToolWindowContainerTitleBarGripper>();
            AffectsRender<ToolWindowContainerTitleBarGripper>(TextElement.ForegroundProperty);
            // The default foreground for this type is null, so unless a value is set or inherited,
            // Render skips drawing.
            TextElement.ForegroundProperty.OverrideDefaultValue(typeof(ToolWindowContainerTitleBarGripper), null);
            
        }

        private GeometryGroup DotsGeometry
        {
            get
            {
                // Built once on first use and cached; the three 1x1 squares at (0,0), (2,2) and
                // (0,4) form one zigzag cell of the pattern.
                if (_dotsGeometry == null)
                {
                    var geometryGroup = new GeometryGroup();
                    geometryGroup.Children.Add(new RectangleGeometry(new Rect(0, 0, 1, 1)));
                    geometryGroup.Children.Add(new RectangleGeometry(new Rect(2, 2, 1, 1)));
                    geometryGroup.Children.Add(new RectangleGeometry(new Rect(0, 4, 1, 1)));
                    _dotsGeometry = geometryGroup;
                }
                return _dotsGeometry;
            }
        }

        /// <summary>
        /// Gets or sets a brush that describes the foreground color.
        /// </summary>
        /// <returns>The brush that specifies the foreground color.</returns>
        public IBrush? Foreground
        {
            get => GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        /// <summary>
        /// Draws the control's content on the supplied <c>DrawingContext</c>.
        /// </summary>
        /// <param name="context">The <c>DrawingContext</c> to draw on.</param>
        public override void Render(DrawingContext context)
        {
            var foreground = Foreground;

            // Draw the dots
            if (foreground != null)
            {
                var dotsBrush = new DrawingBrush(new GeometryDrawing()
                {
                    Brush = foreground,
                    Geometry = DotsGeometry
                });
                dotsBrush.TileMode = TileMode.Tile;
                // Source and destination are the same 4x5 absolute rectangle, so the cell is drawn
                // at 1:1 scale and repeats every 4 pixels across and every 5 down; a 12x10 gripper
                // holds 3 by 2 tiles, which is 18 dots.
                dotsBrush.SourceRect = new RelativeRect(new Rect(0, 0, 4, 5), RelativeUnit.Absolute);
                dotsBrush.DestinationRect = new RelativeRect(new Rect(0, 0, 4, 5), RelativeUnit.Absolute); ;
                // Bounds.Size gives a rectangle at the local origin, so the tiles cover the
                // control's full area.
                context.DrawRectangle(dotsBrush, null, new Rect(Bounds.Size));
            }
        }
    }
}
