using System;

namespace Xceed.Grid
{
  /// <summary>
  /// A row of the grid, with the row selector drawn beside it in the row selector pane.
  /// </summary>
  public abstract class Row : VisualGridElement
  {
    private static readonly object HeightPropertyKey = new object();

    private RowSelector m_rowSelector;

    protected Row()
    {
      m_rowSelector = new RowSelector( this );
    }

    protected Row( Row template )
      : base( template )
    {
      m_rowSelector = new RowSelector( this );
    }

    /// <summary>
    /// The grid that holds the row.
    /// </summary>
    public GridControl ParentGrid
    {
      get
      {
        return m_gridControl;
      }
    }

    public RowSelector RowSelector
    {
      get
      {
        return m_rowSelector;
      }
    }

    /// <summary>
    /// Unset, the height fits one line of the row's font.
    /// </summary>
    public int Height
    {
      get
      {
        object value = this.GetPropertyValue( Row.HeightPropertyKey );

        if( value != GridElementBase.PropertyNotSetObject )
          return ( int )value;

        return this.Font.Height + 4;
      }
      set
      {
        if( value < 1 )
          throw new ArgumentOutOfRangeException( "Height" );

        this.SetPropertyValue( Row.HeightPropertyKey, value );
        this.Invalidate();
      }
    }
  }
}
