/*
 * Typed list of GridReportStyle objects, such as the DetailGrids list of a GridReportStyle, built
 * on ListBase. Each public member casts or forwards to a List* method of the base. The OnInsert
 * override cancels the insertion of any object that is already in the list.
 */
using System;
using System.ComponentModel;
using Xceed.Utils.Collections;

namespace Xceed.Grid.Reporting
{
  public class GridReportStyleList : ListBase
  {
    public GridReportStyleList() : base()
    {
    }

    protected GridReportStyleList( int initialCapacity ) : base( initialCapacity )
    {
    }

    public bool Contains( GridReportStyle value )
    {
      return base.ListContains( value );
    }

    public int IndexOf( GridReportStyle value )
    {
      return base.ListIndexOf( value );
    }

    public GridReportStyle this[ int index ]
    {
      get
      {
        return ( GridReportStyle )base.ListGetItem( index );
      }
    }

    public void RemoveAt( int index )
    {
      base.ListRemoveAt( index );
    }

    public void Insert( int index, GridReportStyle value )
    {
      base.ListInsert( index, value );
    }

    public void Remove( GridReportStyle value )
    {
      base.ListRemove( value );
    }

    public void Clear()
    {
      base.ListClear();
    }

    public int Add( GridReportStyle value )
    {
      return base.ListAdd( value );
    }

    public void AddRange( GridReportStyle[] values )
    {
      // A null array throws ArgumentNullException before any element is added.
      if( values == null )
        throw new ArgumentNullException( "values" );

      foreach( GridReportStyle gridReportStyle in values )
      {
        base.ListAdd( gridReportStyle );
      }
    }

    /// <summary>
    /// cancel may already be true on entry; the base hook runs only when neither the caller nor the
    /// duplicate check has cancelled the insertion.
    /// </summary>
    protected override void OnInsert( ref int index, [ReadOnly( true )]object value, ref bool cancel )
    {
      //make sure that an object is added only once in the List
      if( this.ListContains( value ) )
        cancel = true;

      if( !cancel )
        base.OnInsert( ref index, value, ref cancel );
    }
  }
}
