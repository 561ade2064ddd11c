using System;

namespace Xceed.Editors
{
  /// <summary>
  /// A control that snaps the size it is given to whole items, as a DropDownContainer asks of the
  /// control it holds.
  /// </summary>
  public interface ISupportIntegralResizing
  {
    bool IntegralHeight { get; set; }

    bool IntegralWidth { get; set; }

    int GetPreferredWidth( int width );

    int GetPreferredHeight( int height );
  }
}
