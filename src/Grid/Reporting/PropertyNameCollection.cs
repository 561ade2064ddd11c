/*
 * Ordered set of property names checked against a single type. Each name is resolved through
 * TypeDescriptor to that type's PropertyDescriptor, and the descriptor is what the list stores;
 * the indexer turns it back into a name. Add, Remove, Contains and IndexOf all go through
 * GetDescriptor, so a name the type does not have throws ArgumentException rather than returning
 * false or -1.
 */
using System;
using System.ComponentModel;
using Xceed.Utils.Collections;

namespace Xceed.Grid.Reporting
{
  public class PropertyNameCollection : ListBase
  {
    private Type m_objectType;

    public void Remove( string value )
    {
      base.ListRemove( this.GetDescriptor( value ) );
    }

    public void RemoveAt( int index )
    {
      base.ListRemoveAt( index );
    }

    public bool Contains( string value )
    {
      return base.ListContains( this.GetDescriptor( value ) );
    }

    public int IndexOf( string value )
    {
      return base.ListIndexOf( this.GetDescriptor( value ) );
    }

    public int Add( string value )
    {
      PropertyDescriptor descriptor = this.GetDescriptor( value );
      // A duplicate name throws InvalidOperationException here, rather than being silently skipped
      // as in the style lists.
      if( base.ListContains( descriptor ) )
        throw new InvalidOperationException( "The specified property name already exists in the collection." );

      return base.ListAdd( descriptor );
    }

    public string this[ int index ]
    {
      get
      {
        return ( ( PropertyDescriptor )base.ListGetItem( index ) ).Name;
      }
    }

    public void Clear()
    {
      base.ListClear();
    }

    /// <summary>
    /// Internal, so only this assembly creates instances, each bound to one type for its lifetime.
    /// </summary>
    internal PropertyNameCollection( Type type )
    {
      m_objectType = type;
    }

    private PropertyDescriptor GetDescriptor( string propertyName )
    {
      // The name indexer of the collection returned by TypeDescriptor.GetProperties yields null
      // for an unknown name, which the next check turns into an exception.
      PropertyDescriptor descriptor = TypeDescriptor.GetProperties( m_objectType )[ propertyName ];

      if( descriptor == null )
        throw new ArgumentException( "The specified property (" + propertyName + ") does not exist in the " + m_objectType.Name + " class.", propertyName );

      return descriptor;
    }
  }
}
