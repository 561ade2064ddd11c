using System;
using System.Globalization;

namespace Xceed.Grid
{
  /// <summary>
  /// The meeting of a row and a column. Its value is painted by the column's viewer, with the
  /// cell's null value, null text and format.
  /// </summary>
  public class Cell : VisualGridElement
  {
    private Row m_parentRow;
    private Column m_parentColumn;
    private object m_value;
    private object m_nullValue;
    private string m_nullText = string.Empty;
    private IFormatProvider m_formatProvider = CultureInfo.CurrentCulture;
    private string m_formatSpecifier;

    internal Cell( Row parentRow, Column parentColumn )
    {
      m_parentRow = parentRow;
      m_parentColumn = parentColumn;
    }

    public Row ParentRow
    {
      get
      {
        return m_parentRow;
      }
    }

    public Column ParentColumn
    {
      get
      {
        return m_parentColumn;
      }
    }

    public object Value
    {
      get
      {
        return m_value;
      }
      set
      {
        m_value = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// A value shown as NullText, like null and DBNull.
    /// </summary>
    public object NullValue
    {
      get
      {
        return m_nullValue;
      }
      set
      {
        m_nullValue = value;
        this.Invalidate();
      }
    }

    public string NullText
    {
      get
      {
        return m_nullText;
      }
      set
      {
        m_nullText = ( value == null ) ? string.Empty : value;
        this.Invalidate();
      }
    }

    public IFormatProvider FormatProvider
    {
      get
      {
        return m_formatProvider;
      }
      set
      {
        m_formatProvider = ( value == null ) ? CultureInfo.CurrentCulture : value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// The format string given to formattable values, such as "N2" or "d".
    /// </summary>
    public string FormatSpecifier
    {
      get
      {
        return m_formatSpecifier;
      }
      set
      {
        m_formatSpecifier = value;
        this.Invalidate();
      }
    }

    internal override VisualGridElement ParentElement
    {
      get
      {
        return m_parentRow;
      }
    }
  }
}
