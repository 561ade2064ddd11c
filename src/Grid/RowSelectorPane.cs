/*
 * Holds the appearance and behavior settings for the row selector area of a grid group: six image
 * indexes, an image list, whether rows may be resized, and hot tracking. No setting has a field of
 * its own. Each is kept in the base element's property store under a private static key. Getters
 * fall back to a virtual Default value when nothing is stored, setters skip equal values, and
 * Reset methods remove the entry. The visual settings invalidate the pane, and every public
 * setting except HotTracking raises its own change event. ShouldSerialize methods report whether
 * an entry exists, so the designer persists only values that were set explicitly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Xceed.Grid;

namespace Xceed.Grid
{
	/// <summary>
	/// The pane adds no instance fields to GroupMargin. Even the internal RowToResize is kept
	/// through the base's property-store calls, keyed by the static objects declared beside each
	/// member.
	/// </summary>
	public class RowSelectorPane : GroupMargin
	{
    #region CONSTRUCTORS
    #endregion

    #region PROTECTED CONSTRUCTORS

		/// <summary>
		/// All settings start unset here, so every getter returns its fallback until a value is
		/// assigned.
		/// </summary>
		public RowSelectorPane()
		{
		}

		/// <summary>
		/// Reached through CreateInstance. It passes the template and the new parent group to the
		/// base and does no copying of its own.
		/// </summary>
		protected RowSelectorPane( RowSelectorPane template, GroupBase parentGroup )
			: base( template, parentGroup )
		{
		}
    #endregion

    #region PUBLIC METHODS

		/// <summary>
		/// Builds a new ImageList on each call from three icons embedded in the assembly that
		/// defines RowSelector.RowSelectorType. They are added in the order Insertion, Edition,
		/// Current, so with all three present they sit at indexes 0, 1 and 2. A missing resource is
		/// skipped without error, which moves each later icon down one index: if Insertion is
		/// absent, Edition becomes index 0. The list is not kept by this class, so disposing it is
		/// left to the caller.
		/// </summary>
		public static ImageList GetDefaultImageList()
		{
			ImageList newImageList = new ImageList();

			string indexResourceName = String.Empty;
			indexResourceName = "Xceed.Grid.Bitmaps.Insertion.ico";
			// GetManifestResourceStream returns null when no resource has this exact,
			// case-sensitive name. The null check below turns that into a skipped image rather
			// than an exception.
			using( Stream resourceStream = RowSelector.RowSelectorType.Assembly.GetManifestResourceStream( indexResourceName ) )
			{
				// Copying into a new Bitmap lets the image outlive the stream that the using block
				// closes. GDI+ images loaded straight from a stream need that stream to stay open.
				// The loaded image itself is disposed once copied.
				if( resourceStream != null )
					using( Image image = Image.FromStream( resourceStream ) )
						newImageList.Images.Add( new Bitmap( image ) );
			}

			// This icon's final index depends on whether the first load succeeded: it is 1 after a
			// successful load and 0 otherwise.
			indexResourceName = "Xceed.Grid.Bitmaps.Edition.ico";
			using( Stream resourceStream = RowSelector.RowSelectorType.Assembly.GetManifestResourceStream( indexResourceName ) )
			{
				if( resourceStream != null )
					using( Image image = Image.FromStream( resourceStream ) )
						newImageList.Images.Add( new Bitmap( image ) );
			}

			// This icon lands at index 2 only when both earlier loads succeeded.
			indexResourceName = "Xceed.Grid.Bitmaps.Current.ico";
			using( Stream resourceStream = RowSelector.RowSelectorType.Assembly.GetManifestResourceStream( indexResourceName ) )
			{
				if( resourceStream != null )
					using( Image image = Image.FromStream( resourceStream ) )
						newImageList.Images.Add( new Bitmap( image ) );
			}

			return newImageList;
		}
    #endregion

    #region PUBLIC PROPERTIES

		/// <summary>
		/// Reads always yield Borders.Empty, whatever the base may hold, so any code reading
		/// Borders through this pane sees no borders.
		/// </summary>
		public override Borders Borders
		{
			get
			{
				return Xceed.Grid.Borders.Empty;
			}
		}

		/// <summary>
		/// SystemColors.Control follows the user's system color scheme instead of a fixed RGB
		/// value.
		/// </summary>
		protected override Color DefaultBackColor
		{
			get
			{
				return SystemColors.Control;
			}
		}

    #region CurrentImageIndex Property

		/// <summary>
		/// Keys are matched by reference, so each new object() is a unique identity for one
		/// property entry or one event's handler list. Being static, they are shared by all panes,
		/// while the values stay per instance.
		/// </summary>
		private static readonly object CurrentImageIndexPropertyKey = new object();
		private static readonly object CurrentImageIndexChangedEventKey = new object();

		/// <summary>
		/// AmbientValue(int.MinValue) tells the designer that int.MinValue means "not set". The
		/// setter keeps that meaning at run time by resetting rather than storing it.
		/// </summary>
		[TypeConverter( "Xceed.Grid.Design.RowSelectorPaneImageIndexConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
		[Editor( "System.Windows.Forms.Design.ImageIndexEditor, "
		+ "System.Design, Version=4.0.0.0, Culture=neutral, "
		+ "PublicKeyToken=b03f5f7f11d50a3a", typeof( UITypeEditor ) ) ]
		[Localizable( true )]
		[Description( "The index of the image to use to represent the current row.")]
		[Category( "Appearance" ) ]
		[AmbientValue( int.MinValue ) ]
		public int CurrentImageIndex
		{
			// A stored entry wins; otherwise the virtual DefaultCurrentImageIndex is used. The
			// test compares by reference against the base's not-set marker object, so anything
			// else found here is the boxed int the setter stored.
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.CurrentImageIndexPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( int )value;

				return this.DefaultCurrentImageIndex;
			}
			set
			{
				// int.MinValue is never stored: it clears the entry instead. When no entry
				// existed, nothing is invalidated and no event is raised.
				if( value == int.MinValue )
				{
					this.ResetCurrentImageIndex();
					return;
				}

				// Equality is checked only when an entry exists. With nothing stored, assigning 3
				// stores it and raises the event; assigning 3 again returns here with no repaint
				// and no event. Assigning -2 to an unset property still stores it. The getter's
				// result is unchanged, yet the event fires and ShouldSerializeCurrentImageIndex
				// starts returning true.
				if( this.IsPropertyDefined( RowSelectorPane.CurrentImageIndexPropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.CurrentImageIndexPropertyKey ) ) )
						return;
				}

				this.SetPropertyValue( RowSelectorPane.CurrentImageIndexPropertyKey, value );

				// The new value is already stored before the repaint request and the event, so
				// handlers read the updated index.
				this.Invalidate();
				this.OnCurrentImageIndexChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Fallback for every pane of this type when no entry is stored. An override changes the
		/// getter's result only in that case, and such a value is never serialized.
		/// </summary>
		protected virtual int DefaultCurrentImageIndex
		{
			get
			{
				return -2;
			}
		}

		/// <summary>
		/// Removing the entry makes the getter fall back to the default. The repaint and event
		/// happen only when an entry actually existed, so calling this twice notifies once.
		/// </summary>
		public void ResetCurrentImageIndex()
		{
			if( this.IsPropertyDefined( RowSelectorPane.CurrentImageIndexPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.CurrentImageIndexPropertyKey );

				this.Invalidate();
				this.OnCurrentImageIndexChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Being private is enough here, because the Windows Forms designer finds ShouldSerializeX
		/// and ResetX methods by naming convention through reflection. Only explicitly set values
		/// are written out, including ones equal to the default.
		/// </summary>
		private bool ShouldSerializeCurrentImageIndex()
		{
			return this.IsPropertyDefined( RowSelectorPane.CurrentImageIndexPropertyKey );
		}

		/// <summary>
		/// Handlers live in the base's store under CurrentImageIndexChangedEventKey, not in a
		/// delegate field. Add, remove and RaiseEvent must all use that same key.
		/// </summary>
		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the CurrentImageIndex property is changed." ) ]
		public event EventHandler CurrentImageIndexChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.CurrentImageIndexChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.CurrentImageIndexChangedEventKey, value );
			}
		}

		/// <summary>
		/// An override that skips the base call leaves subscribers to CurrentImageIndexChanged
		/// unnotified.
		/// </summary>
		protected virtual void OnCurrentImageIndexChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.CurrentImageIndexChangedEventKey, e );
		}
    #endregion

    #region DefaultImageIndex Property
		/// <summary>
		/// DefaultImageIndex follows the same get, sentinel, equality, reset and serialize rules as
		/// CurrentImageIndex, with DefaultDefaultImageIndex as its fallback.
		/// </summary>
		private static readonly object DefaultImageIndexPropertyKey = new object();
		private static readonly object DefaultImageIndexChangedEventKey = new object();

		[TypeConverter( "Xceed.Grid.Design.RowSelectorPaneImageIndexConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
		[Editor( "System.Windows.Forms.Design.ImageIndexEditor, "
		+ "System.Design, Version=4.0.0.0, Culture=neutral, "
		+ "PublicKeyToken=b03f5f7f11d50a3a", typeof( UITypeEditor ) ) ]
		[Localizable( true )]
		[Description( "The index of the image to use by default.")]
		[Category( "Appearance" ) ]
		[AmbientValue( int.MinValue ) ]
		public int DefaultImageIndex
		{
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.DefaultImageIndexPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( int )value;

				return this.DefaultDefaultImageIndex;
			}
			set
			{
				// As with the other index properties, int.MinValue routes to
				// ResetDefaultImageIndex. Any other int, negatives included, is stored as given,
				// and ImageList is not consulted.
				if( value == int.MinValue )
				{
					this.ResetDefaultImageIndex();
					return;
				}

				if( this.IsPropertyDefined( RowSelectorPane.DefaultImageIndexPropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.DefaultImageIndexPropertyKey ) ) )
						return;
				}

				this.SetPropertyValue( RowSelectorPane.DefaultImageIndexPropertyKey, value );

				this.Invalidate();
				this.OnDefaultImageIndexChanged( EventArgs.Empty );
			}
		}

		protected virtual int DefaultDefaultImageIndex
		{
			get
			{
				return -2;
			}
		}

		public void ResetDefaultImageIndex()
		{
			if( this.IsPropertyDefined( RowSelectorPane.DefaultImageIndexPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.DefaultImageIndexPropertyKey );

				this.Invalidate();
				this.OnDefaultImageIndexChanged( EventArgs.Empty );
			}
		}

		private bool ShouldSerializeDefaultImageIndex()
		{
			return this.IsPropertyDefined( RowSelectorPane.DefaultImageIndexPropertyKey );
		}

		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the DefaultImageIndex property is changed." ) ]
		public event EventHandler DefaultImageIndexChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.DefaultImageIndexChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.DefaultImageIndexChangedEventKey, value );
			}
		}

		protected virtual void OnDefaultImageIndexChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.DefaultImageIndexChangedEventKey, e );
		}
    #endregion

    #region EditImageIndex Property

		/// <summary>
		/// EditImageIndex uses its own pair of keys, so its stored value and its handlers never mix
		/// with those of the other index properties.
		/// </summary>
		private static readonly object EditImageIndexPropertyKey = new object();
		private static readonly object EditImageIndexChangedEventKey = new object();

		[TypeConverter( "Xceed.Grid.Design.RowSelectorPaneImageIndexConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
		[Editor( "System.Windows.Forms.Design.ImageIndexEditor, "
		+ "System.Design, Version=4.0.0.0, Culture=neutral, "
		+ "PublicKeyToken=b03f5f7f11d50a3a", typeof( UITypeEditor ) ) ]
		[Localizable( true )]
		[Description( "The index of the image to use to represent the row being edited.")]
		[Category( "Appearance" ) ]
		[AmbientValue( int.MinValue ) ]
		public int EditImageIndex
		{
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.EditImageIndexPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( int )value;

				return this.DefaultEditImageIndex;
			}
			set
			{
				if( value == int.MinValue )
				{
					this.ResetEditImageIndex();
					return;
				}

				if( this.IsPropertyDefined( RowSelectorPane.EditImageIndexPropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.EditImageIndexPropertyKey ) ) )
						return;
				}

				// Each index property stores only its own entry; changing EditImageIndex leaves
				// every other index and ImageList untouched.
				this.SetPropertyValue( RowSelectorPane.EditImageIndexPropertyKey, value );

				this.Invalidate();
				this.OnEditImageIndexChanged( EventArgs.Empty );
			}
		}

		protected virtual int DefaultEditImageIndex
		{
			get
			{
				return -2;
			}
		}

		public void ResetEditImageIndex()
		{
			if( this.IsPropertyDefined( RowSelectorPane.EditImageIndexPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.EditImageIndexPropertyKey );

				this.Invalidate();
				this.OnEditImageIndexChanged( EventArgs.Empty );
			}
		}

		private bool ShouldSerializeEditImageIndex()
		{
			return this.IsPropertyDefined( RowSelectorPane.EditImageIndexPropertyKey );
		}

		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the EditImageIndex property is changed." ) ]
		public event EventHandler EditImageIndexChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.EditImageIndexChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.EditImageIndexChangedEventKey, value );
			}
		}

		protected virtual void OnEditImageIndexChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.EditImageIndexChangedEventKey, e );
		}
    #endregion

    #region SelectedImageIndex Property

		/// <summary>
		/// SelectedImageIndex repeats the same store, fallback and event scheme under its own keys.
		/// </summary>
		private static readonly object SelectedImageIndexPropertyKey = new object();
		private static readonly object SelectedImageIndexChangedEventKey = new object();

		[TypeConverter( "Xceed.Grid.Design.RowSelectorPaneImageIndexConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
		[Editor( "System.Windows.Forms.Design.ImageIndexEditor, "
		+ "System.Design, Version=4.0.0.0, Culture=neutral, "
		+ "PublicKeyToken=b03f5f7f11d50a3a", typeof( UITypeEditor ) ) ]
		[Localizable( true )]
		[Description( "Gets or sets the index of the image displayed when a Row is selected." )]
		[Category( "Appearance" ) ]
		[AmbientValue( int.MinValue ) ]
		public int SelectedImageIndex
		{
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.SelectedImageIndexPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( int )value;

				return this.DefaultSelectedImageIndex;
			}
			set
			{
				if( value == int.MinValue )
				{
					this.ResetSelectedImageIndex();
					return;
				}

				if( this.IsPropertyDefined( RowSelectorPane.SelectedImageIndexPropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.SelectedImageIndexPropertyKey ) ) )
						return;
				}

				// Setting one index property raises only its own change event; subscribers to the
				// other index events are not called.
				this.SetPropertyValue( RowSelectorPane.SelectedImageIndexPropertyKey, value );

				this.Invalidate();
				this.OnSelectedImageIndexChanged( EventArgs.Empty );
			}
		}

		protected virtual int DefaultSelectedImageIndex
		{
			get
			{
				return -2;
			}
		}

		public void ResetSelectedImageIndex()
		{
			if( this.IsPropertyDefined( RowSelectorPane.SelectedImageIndexPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.SelectedImageIndexPropertyKey );

				this.Invalidate();
				this.OnSelectedImageIndexChanged( EventArgs.Empty );
			}
		}

		private bool ShouldSerializeSelectedImageIndex()
		{
			return this.IsPropertyDefined( RowSelectorPane.SelectedImageIndexPropertyKey );
		}

		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the SelectedImageIndex property is changed." ) ]
		public event EventHandler SelectedImageIndexChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.SelectedImageIndexChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.SelectedImageIndexChangedEventKey, value );
			}
		}

		protected virtual void OnSelectedImageIndexChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.SelectedImageIndexChangedEventKey, e );
		}
    #endregion

    #region ErrorImageIndex Property

		/// <summary>
		/// ErrorImageIndex follows the same scheme, with DefaultErrorImageIndex as its fallback
		/// when unset.
		/// </summary>
		private static readonly object ErrorImageIndexPropertyKey = new object();
		private static readonly object ErrorImageIndexChangedEventKey = new object();

		[TypeConverter( "Xceed.Grid.Design.RowSelectorPaneImageIndexConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
		[Editor( "System.Windows.Forms.Design.ImageIndexEditor, "
		+ "System.Design, Version=4.0.0.0, Culture=neutral, "
		+ "PublicKeyToken=b03f5f7f11d50a3a", typeof( UITypeEditor ) ) ]
		[Localizable( true )]
		[Description( "Gets or sets the index of the image displayed when a row contains an error." )]
		[Category( "Appearance" ) ]
		[AmbientValue( int.MinValue ) ]
		public int ErrorImageIndex
		{
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.ErrorImageIndexPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( int )value;

				return this.DefaultErrorImageIndex;
			}
			set
			{
				if( value == int.MinValue )
				{
					this.ResetErrorImageIndex();
					return;
				}

				if( this.IsPropertyDefined( RowSelectorPane.ErrorImageIndexPropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.ErrorImageIndexPropertyKey ) ) )
						return;
				}

				this.SetPropertyValue( RowSelectorPane.ErrorImageIndexPropertyKey, value );

				this.Invalidate();
				this.OnErrorImageIndexChanged( EventArgs.Empty );
			}
		}

		protected virtual int DefaultErrorImageIndex
		{
			get
			{
				return -2;
			}
		}

		/// <summary>
		/// Like the other Reset methods, this is also what the designer calls to restore the
		/// default, and what the setter calls for int.MinValue.
		/// </summary>
		public void ResetErrorImageIndex()
		{
			if( this.IsPropertyDefined( RowSelectorPane.ErrorImageIndexPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.ErrorImageIndexPropertyKey );

				this.Invalidate();
				this.OnErrorImageIndexChanged( EventArgs.Empty );
			}
		}

		private bool ShouldSerializeErrorImageIndex()
		{
			return this.IsPropertyDefined( RowSelectorPane.ErrorImageIndexPropertyKey );
		}

		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the ErrorImageIndex property is changed." ) ]
		public event EventHandler ErrorImageIndexChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.ErrorImageIndexChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.ErrorImageIndexChangedEventKey, value );
			}
		}

		protected virtual void OnErrorImageIndexChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.ErrorImageIndexChangedEventKey, e );
		}
    #endregion

    #region InsertImageIndex Property

		/// <summary>
		/// InsertImageIndex is the last of the six index properties built on this same pattern.
		/// </summary>
		private static readonly object InsertImageIndexPropertyKey = new object();
		private static readonly object InsertImageIndexChangedEventKey = new object();

		[TypeConverter( "Xceed.Grid.Design.RowSelectorPaneImageIndexConverter,Xceed.Grid.v4.2.Design,Version=4.2.19072.22340,Culture=neutral,PublicKeyToken=ba83ff368b7563c6" )]
		[Editor( "System.Windows.Forms.Design.ImageIndexEditor, "
		+ "System.Design, Version=4.0.0.0, Culture=neutral, "
		+ "PublicKeyToken=b03f5f7f11d50a3a", typeof( UITypeEditor ) ) ]
		[Localizable( true )]
		[Description( "The index of the image to use to represent the insertion row." )]
		[Category( "Appearance" ) ]
		[AmbientValue( int.MinValue ) ]
		public int InsertImageIndex
		{
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.InsertImageIndexPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( int )value;

				return this.DefaultInsertImageIndex;
			}
			set
			{
				if( value == int.MinValue )
				{
					this.ResetInsertImageIndex();
					return;
				}

				if( this.IsPropertyDefined( RowSelectorPane.InsertImageIndexPropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.InsertImageIndexPropertyKey ) ) )
						return;
				}

				this.SetPropertyValue( RowSelectorPane.InsertImageIndexPropertyKey, value );

				this.Invalidate();
				this.OnInsertImageIndexChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Each index fallback is a separate virtual member, so a subclass can change one default
		/// without affecting the others.
		/// </summary>
		protected virtual int DefaultInsertImageIndex
		{
			get
			{
				return -2;
			}
		}

		public void ResetInsertImageIndex()
		{
			if( this.IsPropertyDefined( RowSelectorPane.InsertImageIndexPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.InsertImageIndexPropertyKey );

				this.Invalidate();
				this.OnInsertImageIndexChanged( EventArgs.Empty );
			}
		}

		private bool ShouldSerializeInsertImageIndex()
		{
			return this.IsPropertyDefined( RowSelectorPane.InsertImageIndexPropertyKey );
		}

		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the InsertImageIndex property is changed." ) ]
		public event EventHandler InsertImageIndexChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.InsertImageIndexChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.InsertImageIndexChangedEventKey, value );
			}
		}

		protected virtual void OnInsertImageIndexChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.InsertImageIndexChangedEventKey, e );
		}
    #endregion

    #region AllowRowResize Property

		/// <summary>
		/// AllowRowResize pairs a property key with an event key, like the index properties, but it
		/// has no sentinel value.
		/// </summary>
		private static readonly object AllowRowResizePropertyKey = new object();
		private static readonly object AllowRowResizeChangedEventKey = new object();

		[Category( "Behavior" ) ]
		[Description( "Indicates if the rows can be resized using the row selectors." ) ]
		public bool AllowRowResize
		{
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.AllowRowResizePropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( bool )value;

				return this.DefaultAllowRowResize;
			}
			// Both true and false are stored. Unlike the index setters, this one raises
			// AllowRowResizeChanged without invalidating, since the flag does not change how the
			// pane is drawn. Assigning true while unset still stores it and fires the event, even
			// though the getter already returned true.
			set
			{
				if( this.IsPropertyDefined( RowSelectorPane.AllowRowResizePropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.AllowRowResizePropertyKey ) ) )
						return;
				}

				this.SetPropertyValue( RowSelectorPane.AllowRowResizePropertyKey, value );

				this.OnAllowRowResizeChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// With nothing stored, rows can be resized.
		/// </summary>
		protected virtual bool DefaultAllowRowResize
		{
			get
			{
				return true;
			}
		}

		public void ResetAllowRowResize()
		{
			if( this.IsPropertyDefined( RowSelectorPane.AllowRowResizePropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.AllowRowResizePropertyKey );

				this.OnAllowRowResizeChanged( EventArgs.Empty );
			}
		}

		private bool ShouldSerializeAllowRowResize()
		{
			return this.IsPropertyDefined( RowSelectorPane.AllowRowResizePropertyKey );
		}

		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the AllowRowResize property is changed." ) ]
		public event EventHandler AllowRowResizeChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.AllowRowResizeChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.AllowRowResizeChangedEventKey, value );
			}
		}

		protected virtual void OnAllowRowResizeChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.AllowRowResizeChangedEventKey, e );
		}
    #endregion

    #region HotTracking Property

		/// <summary>
		/// Only a property key exists: HotTracking has no change event, so its setter and reset
		/// only invalidate.
		/// </summary>
		private static readonly object HotTrackingPropertyKey = new object();

		[Category( "Behavior" ) ]
		[Description( "Indicates if hot tracking is enabled for the grid element." ) ]
		public bool HotTracking
		{
			// Resolution order: the stored value first, then AmbientHotTracking while
			// IsHotTrackingAmbient is true, then DefaultHotTracking. As written,
			// IsHotTrackingAmbient is true exactly when nothing is stored. The final fallback is
			// therefore reached only if a subclass overrides IsHotTrackingAmbient to return false
			// while the property is unset.
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.HotTrackingPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( bool )value;

				if( this.IsHotTrackingAmbient )
					return this.AmbientHotTracking;

				return this.DefaultHotTracking;
			}
			set
			{
				if( this.IsPropertyDefined( RowSelectorPane.HotTrackingPropertyKey ) )
				{
					if( value.Equals( this.GetPropertyValue( RowSelectorPane.HotTrackingPropertyKey ) ) )
						return;
				}

				this.SetPropertyValue( RowSelectorPane.HotTrackingPropertyKey, value );

				this.Invalidate();
			}
		}

		/// <summary>
		/// Without an override, the ambient value is DefaultHotTracking, so an unset pane
		/// hot-tracks (true).
		/// </summary>
		protected virtual bool AmbientHotTracking
		{
			get
			{
				return this.DefaultHotTracking;
			}
		}

		/// <summary>
		/// Hidden from the property grid and from designer code generation, because it is derived
		/// from whether HotTracking has a stored value.
		/// </summary>
		[Browsable( false ), 
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
		public virtual bool IsHotTrackingAmbient
		{
			get
			{
				return ( !this.IsPropertyDefined( RowSelectorPane.HotTrackingPropertyKey ) );
			}
		}

		protected virtual bool DefaultHotTracking
		{
			get
			{
				return true;
			}
		}

		public void ResetHotTracking()
		{
			if( this.IsPropertyDefined( RowSelectorPane.HotTrackingPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.HotTrackingPropertyKey );

				this.Invalidate();
			}
		}

		private bool ShouldSerializeHotTracking()
		{
			return this.IsPropertyDefined( RowSelectorPane.HotTrackingPropertyKey );
		}
    #endregion

    #region ImageList Property

		/// <summary>
		/// ImageList keeps an object reference in the property store under this key.
		/// </summary>
		private static readonly object ImageListPropertyKey = new object();
		private static readonly object ImageListChangedEventKey = new object();

		/// <summary>
		/// RefreshProperties.All makes the property grid re-read every property after ImageList
		/// changes, so the displayed values of the other properties are refreshed too.
		/// </summary>
		[Category( "Appearance" ) ]
		[Description( "The list of images that will be used by each RowSelector when needed." )]
		[RefreshProperties( RefreshProperties.All ) ]
		public ImageList ImageList
		{
			get
			{
				object value = this.GetPropertyValue( RowSelectorPane.ImageListPropertyKey );

				if( value != GridElementBase.PropertyNotSetObject )
					return ( ImageList )value;

				return this.DefaultImageList;
			}
			set
			{
				if( this.IsPropertyDefined( RowSelectorPane.ImageListPropertyKey ) )
				{
					// The comparison is by reference: assigning a different ImageList instance
					// holding the same images counts as a change and raises ImageListChanged.
					if( this.GetPropertyValue( RowSelectorPane.ImageListPropertyKey ) == value )
						return;
				}

				this.SetPropertyValue( RowSelectorPane.ImageListPropertyKey, value );

				this.Invalidate();
				this.OnImageListChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Without an override, an unset pane has no image list. GetDefaultImageList is not used as
		/// a fallback here.
		/// </summary>
		protected virtual ImageList DefaultImageList
		{
			get
			{
				return null;
			}
		}

		public void ResetImageList()
		{
			if( this.IsPropertyDefined( RowSelectorPane.ImageListPropertyKey ) )
			{
				this.RemovePropertyValue( RowSelectorPane.ImageListPropertyKey );

				this.Invalidate();
				this.OnImageListChanged( EventArgs.Empty );
			}
		}

		private bool ShouldSerializeImageList()
		{
			return this.IsPropertyDefined( RowSelectorPane.ImageListPropertyKey );
		}

		[Category( "Property Changed" ) ]
		[Description( "Raised when the value of the ImageList property is changed." ) ]
		public event EventHandler ImageListChanged
		{
			add
			{
				this.AddHandler( RowSelectorPane.ImageListChangedEventKey, value );
			}
			remove
			{
				this.RemoveHandler( RowSelectorPane.ImageListChangedEventKey, value );
			}
		}

		protected virtual void OnImageListChanged( EventArgs e )
		{
			this.RaiseEvent( RowSelectorPane.ImageListChangedEventKey, e );
		}
    #endregion
		#endregion

    #region PROTECTED METHODS

		/// <summary>
		/// The pane passes itself as the template, so the new margin is built by the protected
		/// constructor for the given parent group.
		/// </summary>
		protected internal override GroupMargin CreateInstance( GroupBase parentGroup )
		{
			return new RowSelectorPane( this, parentGroup );
		}

		/// <summary>
		/// Always false, whatever back color has been set, so this pane never reports its back
		/// color as ambient. Its fallback color is the DefaultBackColor above.
		/// </summary>
		public override bool IsBackColorAmbient
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// With OverrideUIStyle set, the base paints the background from the element's own style.
		/// Otherwise the theme draws the row header pane, using the display style's fore and back
		/// colors.
		/// </summary>
		protected internal override void PaintBackground( GridPaintEventArgs e )
		{
			// The early return keeps the themed drawing from painting over the base's background.
			if( this.OverrideUIStyle )
			{
				base.PaintBackground( e );
				return;
			}
			else
			{
				Theme.PaintRowHeaderPane( e.Graphics,
					e.DisplayRectangle,
					e.DisplayVisualStyle.ForeColor,
					e.DisplayVisualStyle.BackColor,
					1d );
			}
		}

		/// <summary>
		/// Hot-state painting happens only when the display visual style overrides the UI style.
		/// With the theme in charge, nothing is drawn here.
		/// </summary>
		protected internal override void PaintHotState( GridPaintEventArgs e )
		{
			if( e.DisplayVisualStyle.OverrideUIStyle )
				base.PaintHotState( e );
		}
    #endregion

		/// <summary>
		/// Internal per-pane slot for the row being resized. It is kept in the property store like
		/// the public settings but raises no event and requests no repaint.
		/// </summary>
		internal Row RowToResize
		{
			get
			{
				if( this.IsPropertyDefined( RowSelectorPane.RowToResizePropertyKey ) )
					return ( Row )this.GetPropertyValue( RowSelectorPane.RowToResizePropertyKey );

				return null;
			}
			set
			{
				// Null removes the entry instead of storing null, so the getter returns null both
				// after clearing and when the slot was never set.
				if( value == null )
				{
					this.RemovePropertyValue( RowSelectorPane.RowToResizePropertyKey );
				}
				else
				{
					this.SetPropertyValue( RowSelectorPane.RowToResizePropertyKey, value );
				}
			}
		}

		/// <summary>
		/// The key is declared after its use, which works because all static initializers of the
		/// class run before any instance member can execute.
		/// </summary>
		private static readonly object RowToResizePropertyKey = new object();
	}
}
