/*
 * A dictionary from ID to boxed values that treats a missing key as "use the default". Callers
 * read with Get, GetNullable or TryGetValue, which cast the stored object back to the requested
 * type. Set with a default value, and SetNullable, remove the key instead of storing a default or
 * empty value. As a result, the dictionary holds only real overrides.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Zip
{
  internal class Properties< ID >
  {
    /// <summary>
    /// Values are stored as object, so reading one back with a type other than the one it was
    /// stored with throws InvalidCastException.
    /// </summary>
    private IDictionary< ID, object > m_properties;

    public Properties()
    {
      m_properties = new Dictionary< ID, object >();
    }

    public bool TryGetValue< T >( ID propertyID, out T value )
    {
      bool gotValue;
      object valueAsObject;
      // The lookup result is assigned inside the condition so it can be returned after the out
      // value is set on either branch.
      if( gotValue = m_properties.TryGetValue( propertyID, out valueAsObject ) == true )
      {
        value = ( T )valueAsObject;
      }
      else
      {
        // A missing key gives default(T), for example null for string or 0 for int, and the method
        // returns false.
        value = default( T );
      }

      return gotValue;
    }

    public T Get< T >( ID propertyID )
    {
      return Get< T >( propertyID, default( T ) );
    }

    public T Get< T >( ID propertyID, T defaultValue )
    {
      object valueAsObject;
      T value;
      if( m_properties.TryGetValue( propertyID, out valueAsObject ) == true )
      {
        value = ( T )valueAsObject;
      }
      else
      {
        value = defaultValue;
      }

      return value;
    }

    public Nullable< T > GetNullable< T >( ID propertyID ) where T: struct
    {
      // A missing key gives a Nullable with no value, so callers can tell "not set" apart from any
      // real value.
      return Get< Nullable< T > >( propertyID, default( Nullable< T > ) );
    }
    
    public void Set< T >( ID propertyID, T value ) where T: class
    {
      m_properties[ propertyID ] = value;
    }

    public void Set< T >( ID propertyID, T value, T defaultValue ) where T: class
    {
      // Storing only non-default values means Get<string> then returns null for a cleared key. For
      // example, Set(id, "abc", "abc") removes the key instead of storing "abc".
      if( value == null || value.Equals( defaultValue ) == true )
      {
        Clear( propertyID );
      }
      else
      {
        m_properties[ propertyID ] = value;
      }
    }

    public void SetNullable< T >( ID propertyID, Nullable< T > value ) where T: struct
    {
      // An empty Nullable removes the key rather than being stored, which keeps GetNullable's
      // "missing means no value" rule.
      if( value.HasValue == true )
      {
        m_properties[ propertyID ] = value;
      }
      else
      {
        Clear( propertyID );
      }
    }

    public bool Clear( ID propertyID )
    {
      // Returns false when nothing was stored under the key.
      return m_properties.Remove( propertyID );
    }
  }
}
