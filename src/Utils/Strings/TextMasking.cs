using System;
using System.ComponentModel;

namespace Xceed.Utils.Strings
{
  /// <summary>
  /// Lays a text out in a display mask, in the MaskedTextBox mask syntax (for example "000-0000").
  /// Characters the mask refuses are skipped, and unfilled positions show the prompt character.
  /// With no mask the text is kept as it is, cut to the maximum length.
  /// </summary>
  internal class TextMasking
  {
    private int m_maxLength;
    private string m_mask = string.Empty;
    private char m_promptChar = '_';

    public TextMasking( int maxLength )
    {
      m_maxLength = maxLength;
    }

    public string Mask
    {
      get
      {
        return m_mask;
      }
      set
      {
        m_mask = ( value == null ) ? string.Empty : value;
      }
    }

    public char PromptChar
    {
      get
      {
        return m_promptChar;
      }
      set
      {
        m_promptChar = value;
      }
    }

    public string Format( string text )
    {
      if( text == null )
        text = string.Empty;

      if( m_mask.Length > 0 )
      {
        MaskedTextProvider provider = new MaskedTextProvider( m_mask );
        provider.PromptChar = m_promptChar;

        foreach( char c in text )
          provider.Add( c );

        text = provider.ToDisplayString();
      }

      return ( text.Length > m_maxLength ) ? text.Substring( 0, m_maxLength ) : text;
    }
  }
}
