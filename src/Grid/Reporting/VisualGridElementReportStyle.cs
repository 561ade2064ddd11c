/*
 * Adds three background-image settings to the inherited grid element report style: the image
 * itself, its alignment and its style. Each setting lives in the inherited Properties collection
 * under its own private static key, so a setting is either stored (defined) or absent, and an
 * absent one reads as a fixed default. Assigning a sentinel value (null, ContentAlignment cast
 * from -1, or ImageStyle.None) calls the matching Reset method, which removes the entry. Every
 * store or removal raises that setting's changed event. The ShouldSerialize methods report whether
 * the entry exists, so only explicitly set values are persisted.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using Xceed.Grid.Reporting.Design;
using Xceed.Utils.XmlSerialization;

namespace Xceed.Grid.Reporting
{
  public class VisualGridElementReportStyle : GridElementReportStyle
  {
    public VisualGridElementReportStyle()
    {
    }

    /// <summary>
    /// Copy constructor used by Clone; copying of stored settings is left entirely to the base
    /// constructor, and the copy starts with no event subscribers because field-like events begin
    /// empty.
    /// </summary>
    protected VisualGridElementReportStyle( VisualGridElementReportStyle visualGridElementReportStyle )
      : base( visualGridElementReportStyle )
    {
    }

    /// <summary>
    /// A subclass that does not override Clone again gets an instance of this class, not of its own
    /// type.
    /// </summary>
    public override object Clone()
    {
      return new VisualGridElementReportStyle( this );
    }

    #region BackgroundImage Property

    /// <summary>
    /// A fresh object is unique by reference, so this key cannot match any other entry in the
    /// Properties collection.
    /// </summary>
    private static readonly object BackgroundImagePropertyKey = new object();

    /// <summary>
    /// XmlIgnore keeps the Image out of XML serialization; XmlBackgroundImage carries it instead.
    /// </summary>
    [Category( "Appearance" )]
    [Description( "The background image of the report element when the report is printed." )]
    [Localizable( true )]
    [XmlIgnore]
    [EndUserDisplayName( "Background Image" )]
    public Image BackgroundImage
    {
      get
      {
        if( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImagePropertyKey ) )
          return ( Image )this.Properties[ VisualGridElementReportStyle.BackgroundImagePropertyKey ];

        return null;
      }
      set
      {
        // Null is how the setting is cleared: the entry is removed and the event fires only if an
        // entry existed.
        if( value == null )
        {
          this.ResetBackgroundImage();
          return;
        }

        // Image does not overload ==, so this compares references: reassigning the same instance
        // does nothing, while a distinct but identical image is stored and raises the event.
        if( ( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImagePropertyKey ) )
          && ( ( Image )this.Properties[ VisualGridElementReportStyle.BackgroundImagePropertyKey ] == value ) )
        {
          return;
        }

        this.Properties[ VisualGridElementReportStyle.BackgroundImagePropertyKey ] = value;
        this.OnBackgroundImageChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    public bool IsBackgroundImageDefined
    {
      get
      {
        return this.Properties.Contains( VisualGridElementReportStyle.BackgroundImagePropertyKey );
      }
    }

    /// <summary>
    /// Once the entry is removed the getter falls back to null; a second reset finds nothing and
    /// stays silent.
    /// </summary>
    public void ResetBackgroundImage()
    {
      if( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImagePropertyKey ) )
      {
        this.Properties.Remove( VisualGridElementReportStyle.BackgroundImagePropertyKey );
        this.OnBackgroundImageChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Designer-pattern method that may stay private; the public method further down exposes the
    /// same test for the XML member.
    /// </summary>
    private bool ShouldSerializeBackgroundImage()
    {
      return this.IsBackgroundImageDefined;
    }

    #region BackgroundImageChanged

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the BackgroundImage property is changed" )]
    public event EventHandler BackgroundImageChanged;

    protected virtual void OnBackgroundImageChanged( EventArgs e )
    {
      if( this.BackgroundImageChanged != null )
        this.BackgroundImageChanged( this, e );
    }
    #endregion

    #region XmlBackgroundImage Property Serialization Methods

    [XmlElement( "BackgroundImage", IsNullable = true )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public XmlImage XmlBackgroundImage
    {
      get
      {
        if( this.BackgroundImage != null )
          return new XmlImage( this.BackgroundImage );

        return null;
      }
      set
      {
        this.BackgroundImage = ( value == null ) ? null : value.ToImage();
      }
    }

    /// <summary>
    /// Matched by name to XmlBackgroundImage, so XML serialization writes that element only when an
    /// image is defined.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public bool ShouldSerializeXmlBackgroundImage()
    {
      return this.ShouldSerializeBackgroundImage();
    }
    #endregion XmlBackgroundImage Property Serialization Methods
    #endregion BackgroundImage Property

    #region BackgroundImageAlignment Property 

    private static readonly object BackgroundImageAlignmentPropertyKey = new object();

    [Category( "Appearance" )]
    [Description( "The alignment of the report element's background image when the report is printed." )]
    [Localizable( true )]
    [EndUserDisplayName( "Background Image Alignment" )]
    public ContentAlignment BackgroundImageAlignment
    {
      get
      {
        if( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey ) )
          return ( ContentAlignment )this.Properties[ VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey ];

        // Default when nothing is stored. On a fresh style, assigning TopLeft still stores it,
        // makes IsBackgroundImageAlignmentDefined true and raises the event, because the check
        // below compares only against a stored value.
        return ContentAlignment.TopLeft;
      }
      set
      {
        // A ContentAlignment cast from -1 is not a defined member; here it acts as the reset
        // sentinel.
        if( value == ( ContentAlignment )( -1 ) )
        {
          this.ResetBackgroundImageAlignment();
          return;
        }

        if( ( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey ) )
          && ( ( ContentAlignment )this.Properties[ VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey ] == value ) )
        {
          return;
        }

        this.Properties[ VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey ] = value;
        this.OnBackgroundImageAlignmentChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    public bool IsBackgroundImageAlignmentDefined
    {
      get
      {
        return this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey );
      }
    }

    /// <summary>
    /// Removing the entry makes the getter return TopLeft again; the event fires only if a value
    /// was actually removed.
    /// </summary>
    public void ResetBackgroundImageAlignment()
    {
      if( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey ) )
      {
        this.Properties.Remove( VisualGridElementReportStyle.BackgroundImageAlignmentPropertyKey );
        this.OnBackgroundImageAlignmentChanged( EventArgs.Empty );
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public bool ShouldSerializeBackgroundImageAlignment()
    {
      // Returns false for the TopLeft default unless TopLeft was assigned explicitly, since only
      // the entry's presence is tested.
      return this.IsBackgroundImageAlignmentDefined;
    }

    #region BackgroundImageAlignmentChanged

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the BackgroundImageAlignment property is changed" )]
    public event EventHandler BackgroundImageAlignmentChanged;

    protected virtual void OnBackgroundImageAlignmentChanged( EventArgs e )
    {
      if( this.BackgroundImageAlignmentChanged != null )
        this.BackgroundImageAlignmentChanged( this, e );
    }
    #endregion
    #endregion BackgroundImageAlignment Property 

    #region BackgroundImageStyle Property 

    private static readonly object BackgroundImageStylePropertyKey = new object();

    [Category( "Appearance" )]
    [Description( "The style of the report element's background image." )]
    [Localizable( true )]
    [EndUserDisplayName( "Background Image Style" )]
    public ImageStyle BackgroundImageStyle
    {
      get
      {
        if( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageStylePropertyKey ) )
          return ( ImageStyle )this.Properties[ VisualGridElementReportStyle.BackgroundImageStylePropertyKey ];

        // Align is reported when nothing is stored; None can never be stored because the setter
        // turns it into a reset.
        return ImageStyle.Align;
      }
      set
      {
        // Assigning None does not store None: it clears the entry, so the getter then returns
        // Align.
        if( value == ImageStyle.None )
        {
          this.ResetBackgroundImageStyle();
          return;
        }

        // Enum values compare by value, so assigning the stored style again is a no-op with no
        // event.
        if( ( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageStylePropertyKey ) )
          && ( ( ImageStyle )this.Properties[ VisualGridElementReportStyle.BackgroundImageStylePropertyKey ] == value ) )
        {
          return;
        }

        this.Properties[ VisualGridElementReportStyle.BackgroundImageStylePropertyKey ] = value;
        this.OnBackgroundImageStyleChanged( EventArgs.Empty );
      }
    }

    [Browsable( false )]
    public bool IsBackgroundImageStyleDefined
    {
      get
      {
        return this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageStylePropertyKey );
      }
    }

    /// <summary>
    /// After removal the getter reports Align again; the event fires only if an entry existed.
    /// </summary>
    public void ResetBackgroundImageStyle()
    {
      if( this.Properties.Contains( VisualGridElementReportStyle.BackgroundImageStylePropertyKey ) )
      {
        this.Properties.Remove( VisualGridElementReportStyle.BackgroundImageStylePropertyKey );
        this.OnBackgroundImageStyleChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Public, unlike the private image variant, but hidden from the property grid and from code
    /// editors.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]

    public bool ShouldSerializeBackgroundImageStyle()
    {
      return this.IsBackgroundImageStyleDefined;
    }

    #region BackgroundImageStyleChanged

    [Category( "Property Changed" )]
    [Description( "Raised when the value of the BackgroundImageStyle property is changed" )]
    public event EventHandler BackgroundImageStyleChanged;

    /// <summary>
    /// Virtual, so a derived style can override it to react to the change; an override that skips
    /// the base call stops subscribers from being notified.
    /// </summary>
    protected virtual void OnBackgroundImageStyleChanged( EventArgs e )
    {
      if( this.BackgroundImageStyleChanged != null )
        this.BackgroundImageStyleChanged( this, e );
    }
    #endregion
    #endregion BackgroundImageStyle Property 
  }
}
