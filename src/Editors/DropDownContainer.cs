using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Editors
{
  /// <summary>
  /// A borderless pop-up window that shows one control below the control it is bound to. A
  /// control that implements ISupportIntegralResizing chooses its own size from the one offered.
  /// Losing the focus closes it.
  /// </summary>
  internal class DropDownContainer : Form
  {
    #region Private data members

    private Control m_boundControl;
    private Control m_content;

    #endregion

    #region Constructors

    public DropDownContainer( Control boundControl, Control content )
    {
      m_boundControl = boundControl;
      m_content = content;

      this.FormBorderStyle = FormBorderStyle.None;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;

      content.Dock = DockStyle.Fill;
      this.Controls.Add( content );
    }

    #endregion

    #region Public properties

    public Control BoundControl
    {
      get
      {
        return m_boundControl;
      }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the content below the bound control, as wide as it and at most height high.
    /// </summary>
    public void DropDown( int height )
    {
      int width = m_boundControl.Width;

      ISupportIntegralResizing resizing = m_content as ISupportIntegralResizing;
      if( resizing != null )
      {
        if( resizing.IntegralWidth )
          width = resizing.GetPreferredWidth( width );

        if( resizing.IntegralHeight )
          height = resizing.GetPreferredHeight( height );
      }

      this.Owner = m_boundControl.FindForm();
      this.Location = m_boundControl.PointToScreen( new Point( 0, m_boundControl.Height ) );
      this.ClientSize = new Size( width, height );
      this.Show();
    }

    #endregion

    #region Protected methods

    protected override void OnDeactivate( EventArgs e )
    {
      base.OnDeactivate( e );
      this.Hide();
    }

    #endregion
  }
}
