using System;

namespace Xceed.Editors
{
  /// <summary>
  /// Space kept free around an editor's text, in pixels: left, right, top, bottom.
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
  }
}
