using System;

namespace Xceed.UI
{
  /// <summary>
  /// Space kept free on each side of a content, in pixels.
  /// </summary>
  public struct Margins
  {
    private int m_left;
    private int m_right;
    private int m_top;
    private int m_bottom;

    public Margins( int left, int right, int top, int bottom )
    {
      m_left = left;
      m_right = right;
      m_top = top;
      m_bottom = bottom;
    }

    public int Left
    {
      get
      {
        return m_left;
      }
    }

    public int Right
    {
      get
      {
        return m_right;
      }
    }

    public int Top
    {
      get
      {
        return m_top;
      }
    }

    public int Bottom
    {
      get
      {
        return m_bottom;
      }
    }

    public static bool operator ==( Margins first, Margins second )
    {
      return ( first.m_left == second.m_left ) && ( first.m_right == second.m_right )
        && ( first.m_top == second.m_top ) && ( first.m_bottom == second.m_bottom );
    }

    public static bool operator !=( Margins first, Margins second )
    {
      return !( first == second );
    }

    public override bool Equals( object obj )
    {
      // A boxed Margins compares by its four sides. Null or any other type gives false.
      return ( obj is Margins ) && ( this == ( Margins )obj );
    }

    public override int GetHashCode()
    {
      // Each side is shifted by a different byte, so sides from 0 to 255 never overlap. Larger or
      // negative sides can collide, which is harmless because equality still compares all four.
      return m_left ^ ( m_right << 8 ) ^ ( m_top << 16 ) ^ ( m_bottom << 24 );
    }
  }
}
