using Avalonia.Controls;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Lets callers add or remove a pseudo-class from a single boolean in one call.
    /// </summary>
    internal static class PseudoClassesExtensionsWorkaround
    {
        /// <summary>
        /// Adds a pseudo-class if a value is true, otherwise removes it.
        /// </summary>
        /// <param name="classes">The pseudo-class list.</param>
        /// <param name="name">The pseudo-class name.</param>
        /// <param name="value">If true, adds the pseudoclass, otherwise removes it.</param>
        public static void SetWorkaround(this IPseudoClasses classes, string name, bool value)
        {
            // As an extension method it can be called on a null reference, so it fails immediately
            // instead of at the Add or Remove call.
            if (classes is null)
                throw new ArgumentNullException(nameof(classes));

            if (value)
                classes.Add(name);
            else
                classes.Remove(name);
        }
    }
}
