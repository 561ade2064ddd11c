namespace Xceed.Zip
{
  /// <summary>
  /// 	<para>Indicates the type of text encoding used inside zip entries.</para>
  /// </summary>
  public enum TextEncoding
  {
    /// <summary>
    /// 	<para>Specifies that the encoding used in zip entries will be a
    ///                   conventional single or multiple byte encoding which might differ
    ///                   from one computer to another. This is the most compatible encoding, but
    ///                   will cause non US-ASCII characters such as la cedille to be incorrect
    ///                   because it can't be stored in the text entries of the zip file.</para>
    /// </summary>
    Standard,

    /// <summary>
    /// 	<para>Specifies that the encoding used in the
    ///                   zip entries will be a Unicode encoding that can store
    ///                   any character, independently from any encoding conventions
    ///                   that might change from one computer or culture to another.
    ///                   <note><para><b>Warning</b> : Archive tools
    ///                         from other vendors must be compatible with the Unicode extensions
    ///                         to the ZipFileFormat. Using it with incompatible tools could
    ///                         cause unexpected results.</para></note></para>
    /// </summary>
    Unicode
  }

}
