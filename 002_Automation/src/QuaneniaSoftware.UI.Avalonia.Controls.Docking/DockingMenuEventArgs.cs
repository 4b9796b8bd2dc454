using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
	/// <summary>
	/// Encapsulates data for docking menu operations.
	/// </summary>
	public class DockingMenuEventArgs : DockingWindowEventArgs
	{
		private MenuFlyout menu;
		/// <summary>
		/// Fixed at construction, whereas Menu can be replaced afterwards.
		/// </summary>
		private readonly DockingMenuKind kind;
		/// <summary>
		/// A single static slot shared across all instances, null until assigned.
		/// </summary>
		internal static DockingMenuEventArgs Current;

		/// <summary>
		/// Initializes a new instance of the DockingMenuEventArgs class.
		/// </summary>
		/// <param name="kind">A <see cref="DockingMenuKind" /> value indicating the docking menu to be displayed.</param>
		public DockingMenuEventArgs(DockingMenuKind kind)
		{
			this.kind = kind;
		}

		/// <summary>
		/// Gets or sets the instance of the context menu that will be displayed.
		/// </summary>
		public MenuFlyout Menu
		{
			get => menu;
			set
			{
				if (menu == value)
					return;

				menu = value;
			}
		}

		/// <summary>
		/// Gets a <see cref="DockingMenuKind" /> value indicating the docking menu to be displayed.
		/// </summary>
		public DockingMenuKind Kind => kind;

		/// <summary>
		/// True while nothing is stored in the shared Current slot.
		/// </summary>
		internal static bool HasNoCurrent()
		{
			return Current == null;
		}

		internal static DockingMenuEventArgs GetCurrent()
		{
			return Current;
		}
	}
}
