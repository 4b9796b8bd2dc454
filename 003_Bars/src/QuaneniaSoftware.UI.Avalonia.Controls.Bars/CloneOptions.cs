using Avalonia;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents various options for controlling the cloning process.
	/// </summary>
	public class CloneOptions {

		private Type? cloneType;
		private bool ignoreCloneableObjects;
		private Func<object>? instanceFactory;
		/// <summary>
		/// This is the only option not starting at its type's default; a new instance honors
		/// ICloneable and sets no clone type or factory.
		/// </summary>
		private bool useOriginalObjectWhenCloneUnavailable = true;

		/// <summary>
		/// Gets or sets the type to which to clone.  When cloning a Visual this will override the type of the Visual's DataContext.
		/// </summary>
		[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
		public Type? CloneType {
			// The attribute makes the trimmer keep the public parameterless constructor of any
			// type assigned here, so it can still be created via reflection.
			get => cloneType;
			set => cloneType = value;
		}

		/// <summary>
		/// Gets or sets whether objects that implement <see cref="ICloneable"/> should ignore that implementation when performing a clone operation.
		/// </summary>
		public bool IgnoreCloneableObjects {
			get => ignoreCloneableObjects;
			set => ignoreCloneableObjects = value;
		}
		
		/// <summary>
		/// Gets or sets a <see cref="Func{TResult}"/> to use to create new object instances for cloning.
		/// </summary>
		public Func<object>? InstanceFactory {
			get => instanceFactory;
			set => instanceFactory = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use the original object when no cloneable variant is available.
		/// The default value is <c>true</c>.
		/// </summary>
		/// <remarks>
		/// The original object in this case is returned (and not a clone).
		/// </remarks>
		public bool UseOriginalObjectWhenCloneUnavailable {
			get => useOriginalObjectWhenCloneUnavailable;
			set => useOriginalObjectWhenCloneUnavailable = value;
		}
	}
}
