using System;

namespace Xceed.Grid
{
  /// <summary>
  /// A vertical margin beside the rows of a group, such as the row selector pane. Each group gets
  /// its own copy of a template margin through CreateInstance.
  /// </summary>
  public abstract class GroupMargin : VisualGridElement
  {
    private int m_width = 18;

    protected GroupMargin()
    {
    }

    protected GroupMargin( GroupMargin template, GroupBase parentGroup )
      : base( template )
    {
      m_width = template.m_width;
    }

    protected internal abstract GroupMargin CreateInstance( GroupBase parentGroup );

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

    /// <summary>
    /// True when the margin takes room: it is visible and not zero-wide.
    /// </summary>
    public bool GetPaintable()
    {
      return this.Visible && ( m_width > 0 );
    }
  }
}
