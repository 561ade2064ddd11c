using System;
using System.Globalization;

namespace Xceed.Grid
{
  /// <summary>
  /// The meeting of a row and a column. Its value is painted by the column's viewer, with the
  /// cell's null value, null text and format. In a data row of a bound column, the value is read
  /// from and written to the row's item in the data source.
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
      m_gridControl = parentRow.m_gridControl;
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
        object item = this.DataItem;

        if( item != null )
          return m_parentColumn.PropertyDescriptor.GetValue( item );

        return m_value;
      }
      set
      {
        object item = this.DataItem;

        if( item != null )
          m_parentColumn.PropertyDescriptor.SetValue( item, value );
        else
          m_value = value;

        this.Invalidate();
      }
    }

    /// <summary>
    /// The data source item the value lives in, or null when the cell holds its own value.
    /// </summary>
    private object DataItem
    {
      get
      {
        DataRow row = m_parentRow as DataRow;

        if( ( m_gridControl == null ) || ( row == null ) || ( m_parentColumn.PropertyDescriptor == null ) )
          return null;

        return m_gridControl.GetDataItem( row.Index );
      }
    }

    /// <summary>
    /// A grid line on the right and at the bottom.
    /// </summary>
    public override Borders Borders
    {
      get
      {
        return new Borders( 0, 0, 1, 1 );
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
