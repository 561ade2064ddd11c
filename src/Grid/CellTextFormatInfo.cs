using System;

namespace Xceed.Grid
{
  /// <summary>
  /// What a viewer needs to turn a value into text: the value that counts as null, the text shown
  /// for it, and the format specifier and provider.
  /// </summary>
  public class CellTextFormatInfo
  {
    private object m_nullValue;
    private string m_nullText;
    private IFormatProvider m_formatProvider;
    private string m_formatSpecifier;

    public CellTextFormatInfo( object nullValue, string nullText, IFormatProvider formatProvider, string formatSpecifier )
    {
      m_nullValue = nullValue;
      m_nullText = nullText;
      m_formatProvider = formatProvider;
      m_formatSpecifier = formatSpecifier;
    }

    public static CellTextFormatInfo CreateFromCell( Cell cell )
    {
      return new CellTextFormatInfo( cell.NullValue, cell.NullText, cell.FormatProvider, cell.FormatSpecifier );
    }

    public object NullValue
    {
      get
      {
        return m_nullValue;
      }
    }

    public string NullText
    {
      get
      {
        return m_nullText;
      }
    }

    public IFormatProvider FormatProvider
    {
      get
      {
        return m_formatProvider;
      }
    }

    public string FormatSpecifier
    {
      get
      {
        return m_formatSpecifier;
      }
    }
  }
}
