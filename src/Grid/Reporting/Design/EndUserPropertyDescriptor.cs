using System;
using System.Collections;
using System.ComponentModel;

namespace Xceed.Grid.Reporting.Design
{
  /// <summary>
  /// Wraps a report style property for the end user's property grid: it shows the property under
  /// its EndUserDisplayName and hides it when it is marked EndUserBrowsable( false ). Values,
  /// resets, serialization checks and change notifications go to the wrapped descriptor.
  /// </summary>
  public class EndUserPropertyDescriptor : PropertyDescriptor
  {
    public EndUserPropertyDescriptor( PropertyDescriptor propertyDescriptor )
      : base( propertyDescriptor, EndUserPropertyDescriptor.GetEndUserAttributes( propertyDescriptor ) )
    {
      m_propertyDescriptor = propertyDescriptor;
    }

    public override Type ComponentType
    {
      get
      {
        return m_propertyDescriptor.ComponentType;
      }
    }

    public override bool IsReadOnly
    {
      get
      {
        return m_propertyDescriptor.IsReadOnly;
      }
    }

    public override Type PropertyType
    {
      get
      {
        return m_propertyDescriptor.PropertyType;
      }
    }

    public override TypeConverter Converter
    {
      get
      {
        return m_propertyDescriptor.Converter;
      }
    }

    public override bool SupportsChangeEvents
    {
      get
      {
        return m_propertyDescriptor.SupportsChangeEvents;
      }
    }

    public override bool CanResetValue( object component )
    {
      return m_propertyDescriptor.CanResetValue( component );
    }

    public override object GetValue( object component )
    {
      return m_propertyDescriptor.GetValue( component );
    }

    public override void ResetValue( object component )
    {
      m_propertyDescriptor.ResetValue( component );
    }

    public override void SetValue( object component, object value )
    {
      m_propertyDescriptor.SetValue( component, value );
    }

    public override bool ShouldSerializeValue( object component )
    {
      return m_propertyDescriptor.ShouldSerializeValue( component );
    }

    public override void AddValueChanged( object component, EventHandler handler )
    {
      m_propertyDescriptor.AddValueChanged( component, handler );
    }

    public override void RemoveValueChanged( object component, EventHandler handler )
    {
      m_propertyDescriptor.RemoveValueChanged( component, handler );
    }

    /// <summary>
    /// The attributes that replace the wrapped ones: a DisplayName taken from EndUserDisplayName,
    /// and Browsable( false ) when EndUserBrowsable is false.
    /// </summary>
    private static Attribute[] GetEndUserAttributes( PropertyDescriptor propertyDescriptor )
    {
      ArrayList attributes = new ArrayList();

      EndUserDisplayNameAttribute displayName =
        ( EndUserDisplayNameAttribute )propertyDescriptor.Attributes[ typeof( EndUserDisplayNameAttribute ) ];

      if( displayName != null )
        attributes.Add( new DisplayNameAttribute( displayName.DisplayName ) );

      EndUserBrowsableAttribute browsable =
        ( EndUserBrowsableAttribute )propertyDescriptor.Attributes[ typeof( EndUserBrowsableAttribute ) ];

      if( ( browsable != null ) && ( !browsable.Browsable ) )
        attributes.Add( BrowsableAttribute.No );

      return ( Attribute[] )attributes.ToArray( typeof( Attribute ) );
    }

    private PropertyDescriptor m_propertyDescriptor;
  }
}
