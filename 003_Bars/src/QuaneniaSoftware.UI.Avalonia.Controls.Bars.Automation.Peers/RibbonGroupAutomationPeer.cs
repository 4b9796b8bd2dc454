namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using System.Collections.Generic;
	using System.Linq;
	using global::Avalonia.Automation;
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RibbonGroup"/> control's automation peer implementation.
	/// </summary>
	public class RibbonGroupAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonGroupAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonGroup" /> that is associated with this <see cref="RibbonGroupAutomationPeer" />.</param>
		public RibbonGroupAutomationPeer(RibbonGroup owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Group;
		}

		/// <inheritdoc/>
		protected override string GetAutomationIdCore()
		{
			return this.ResolveAutomationId(base.GetAutomationIdCore);
		}

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
			var children = base.GetChildrenCore()?.ToList();
			if (children != null)
			{
				// Unwrap and inline any child groups so controls can be found together
				for (var i = children.Count - 1; i >= 0; i--)
				{
					// Walking backwards means inserts land only at or after i, so indices still to
					// visit do not shift; inserted peers are not revisited, so one level is
					// unwrapped.
					if (children[i] is RibbonControlGroupAutomationPeer or RibbonMultiRowControlGroupAutomationPeer)
					{
						var childPeer = children[i];
						children.RemoveAt(i);
						// A group with no children is simply removed.
						var grandchildren = childPeer.GetChildren();
						if (grandchildren is not null)
						{
							// Inserting from last to first at index i keeps the original order:
							// [A, G(x, y), B] becomes [A, x, y, B].
							for (var j = grandchildren.Count - 1; j >= 0; j--)
								children.Insert(i, grandchildren[j]);
						}
					}
				}
			}

			return children;
		}

		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			return "ribbon group";
		}

		/// <inheritdoc/>
		protected override string GetNameCore()
		{
			return this.ResolveName(base.GetNameCore);
		}
	}
}
