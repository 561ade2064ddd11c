using System;
using System.Drawing;

namespace Xceed.Grid
{
  /// <summary>
  /// The bar between the fixed columns and the scrolling ones; shown only while a column is fixed.
  /// </summary>
  public class FixedColumnSplitter : VisualGridElement
  {
    private int m_width = 3;

    public FixedColumnSplitter()
    {
    }

    protected FixedColumnSplitter( FixedColumnSplitter template )
      : base( template )
    {
      m_width = template.m_width;
    }

    /// <summary>
    /// Makes the grid's own splitter from the template grid's, in a copy of that grid.
    /// </summary>
    protected internal virtual FixedColumnSplitter CreateInstance()
    {
      return new FixedColumnSplitter( this );
    }

    public int Width
    {
      get
      {
        return m_width;
      }
      set
      {
        if( value < 0 )
          throw new ArgumentOutOfRangeException( "Width" );

        m_width = value;
        this.Invalidate();
      }
    }

    protected override Color DefaultBackColor
    {
      get
      {
        return SystemColors.ControlDark;
      }
    }

    public override bool IsBackColorAmbient
    {
      get
      {
        return false;
      }
    }
  }
}
