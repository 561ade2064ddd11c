using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Xceed.Grid
{
  /// <summary>
  /// Root of the grid elements. Settings live in a sparse store keyed by object, where an unset
  /// setting reads as PropertyNotSetObject (a stored null is a value), and event handlers live in
  /// a list keyed the same way.
  /// </summary>
  public abstract class GridElementBase
  {
    public static readonly object PropertyNotSetObject = new object();

    private HybridDictionary m_properties;
    private EventHandlerList m_events;

    protected GridElementBase()
    {
    }

    /// <summary>
    /// Copies the template's stored settings. Its event handlers stay with it.
    /// </summary>
    protected GridElementBase( GridElementBase template )
    {
      if( template.m_properties != null )
      {
        foreach( DictionaryEntry entry in template.m_properties )
          this.SetPropertyValue( entry.Key, entry.Value );
      }
    }

    protected object GetPropertyValue( object key )
    {
      if( ( m_properties == null ) || ( !m_properties.Contains( key ) ) )
        return GridElementBase.PropertyNotSetObject;

      return m_properties[ key ];
    }

    protected void SetPropertyValue( object key, object value )
    {
      if( m_properties == null )
        m_properties = new HybridDictionary();

      m_properties[ key ] = value;
    }

    protected bool IsPropertyDefined( object key )
    {
      return ( m_properties != null ) && m_properties.Contains( key );
    }

    protected void RemovePropertyValue( object key )
    {
      if( m_properties != null )
        m_properties.Remove( key );
    }

    protected void AddHandler( object key, Delegate handler )
    {
      if( m_events == null )
        m_events = new EventHandlerList();

      m_events.AddHandler( key, handler );
    }

    protected void RemoveHandler( object key, Delegate handler )
    {
      if( m_events != null )
        m_events.RemoveHandler( key, handler );
    }

    /// <summary>
    /// Calls the handlers stored under the key, with this element as the sender.
    /// </summary>
    protected void RaiseEvent( object key, EventArgs e )
    {
      if( m_events == null )
        return;

      EventHandler handler = m_events[ key ] as EventHandler;

      if( handler != null )
        handler( this, e );
    }
  }
}
