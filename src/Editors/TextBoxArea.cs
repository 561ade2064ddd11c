using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Xceed.Editors
{
  /// <summary>
  /// The text box inside an editor, where the text is typed.
  /// </summary>
  [ToolboxItem( false )]
  public class TextBoxArea : TextBox
  {
    public TextBoxArea()
    {
      this.BorderStyle = System.Windows.Forms.BorderStyle.None;
    }

    /// <summary>
    /// The text as typed. The area applies no mask, so it is the text itself.
    /// </summary>
    public string RawText
    {
      get
      {
        return this.Text;
      }
      set
      {
        this.Text = value;
      }
    }
  }
}
