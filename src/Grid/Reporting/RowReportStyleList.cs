using System;
using System.ComponentModel;
using Xceed.Utils.Collections;

namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// Typed list of RowReportStyle where each instance can appear only once.
  /// </summary>
  public class RowReportStyleList : ListBase
  {
    public RowReportStyleList() : base()
    {
    }

    protected RowReportStyleList( int initialCapacity ) : base( initialCapacity )
    {
    }

    public bool Contains( RowReportStyle value )
    {
      return base.ListContains( value );
    }

    public int IndexOf( RowReportStyle value )
    {
      return base.ListIndexOf( value );
    }

    public RowReportStyle this[ int index ]
    {
      get
      {
        return ( RowReportStyle )base.ListGetItem( index );
      }
    }

    public void RemoveAt( int index )
    {
      base.ListRemoveAt( index );
    }

    public void Insert( int index, RowReportStyle value )
    {
      base.ListInsert( index, value );
    }

    public void Remove( RowReportStyle value )
    {
      base.ListRemove( value );
    }

    public void Clear()
    {
      base.ListClear();
    }

    public int Add( RowReportStyle value )
    {
      return base.ListAdd( value );
    }

    /// <summary>
    /// A null array throws; null elements inside it are passed to ListAdd unchanged. Duplicates are
    /// skipped silently through OnInsert.
    /// </summary>
    public void AddRange( RowReportStyle[] values )
    {
      if( values == null )
        throw new ArgumentNullException( "values" );

      foreach( RowReportStyle rowReportStyle in values )
      {
        base.ListAdd( rowReportStyle );
      }
    }

    /// <summary>
    /// Cancels the insert silently when the same object is already present, so Add and Insert do
    /// not throw on duplicates.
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
