using System;

namespace Xceed.Grid
{
  /// <summary>
  /// The widths, in pixels, of the lines drawn on each side of an element.
  /// </summary>
  public struct Borders
  {
    public static readonly Borders Empty = new Borders( 0, 0, 0, 0 );

    private int m_left;
    private int m_top;
    private int m_right;
    private int m_bottom;

    public Borders( int left, int top, int right, int bottom )
    {
      m_left = left;
      m_top = top;
      m_right = right;
      m_bottom = bottom;
    }

    public int Left
    {
      get
      {
        return m_left;
      }
    }

    public int Top
    {
      get
      {
        return m_top;
      }
    }

    public int Right
    {
      get
      {
        return m_right;
      }
    }

    public int Bottom
    {
      get
      {
        return m_bottom;
      }
    }
  }
}
