using System;
using System.Drawing;
using Xceed.UI;

namespace Xceed.Grid
{
  /// <summary>
  /// The text format of a cell plus what a viewer needs to draw its image: the theme and the
  /// colors the cell is painted with.
  /// </summary>
  public class CellImageFormatInfo : CellTextFormatInfo
  {
    private Theme m_theme;
    private Color m_backColor;
    private Color m_foreColor;

    public CellImageFormatInfo( object nullValue, string nullText, IFormatProvider formatProvider, string formatSpecifier, Theme theme, Color backColor, Color foreColor )
      : base( nullValue, nullText, formatProvider, formatSpecifier )
    {
      m_theme = theme;
      m_backColor = backColor;
      m_foreColor = foreColor;
    }

    public Theme Theme
    {
      get
      {
        return m_theme;
      }
    }

    public Color BackColor
    {
      get
      {
        return m_backColor;
      }
    }

    public Color ForeColor
    {
      get
      {
        return m_foreColor;
      }
    }
  }
}
