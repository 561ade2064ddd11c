using System;
using Xceed.UI;

namespace Xceed.Grid
{
  /// <summary>
  /// A grid element: it can be shown or hidden, and it draws with its grid's theme.
  /// </summary>
  public abstract class GridElement : GridElementBase
  {
    private static readonly object VisiblePropertyKey = new object();
    private static readonly object VisibleChangedEventKey = new object();

    internal GridControl m_gridControl;

    protected GridElement()
    {
    }

    protected GridElement( GridElement template )
      : base( template )
    {
    }

    /// <summary>
    /// The grid the element belongs to; null while it belongs to none.
    /// </summary>
    public GridControl GridControl
    {
      get
      {
        return m_gridControl;
      }
    }

    public Theme Theme
    {
      get
      {
        return ( m_gridControl == null ) ? ThemeCache.WindowsClassic : m_gridControl.Theme;
      }
    }

    /// <summary>
    /// Asks the grid that shows this element to repaint it.
    /// </summary>
    public void Invalidate()
    {
      if( m_gridControl != null )
        m_gridControl.Invalidate();
    }

    public bool Visible
    {
      get
      {
        object value = this.GetPropertyValue( GridElement.VisiblePropertyKey );

        if( value != GridElementBase.PropertyNotSetObject )
          return ( bool )value;

        return this.DefaultVisible;
      }
      set
      {
        if( value == this.Visible )
          return;

        this.SetPropertyValue( GridElement.VisiblePropertyKey, value );

        this.Invalidate();
        this.RaiseEvent( GridElement.VisibleChangedEventKey, EventArgs.Empty );
      }
    }

    protected virtual bool DefaultVisible
    {
      get
      {
        return true;
      }
    }

    public event EventHandler VisibleChanged
    {
      add
      {
        this.AddHandler( GridElement.VisibleChangedEventKey, value );
      }
      remove
      {
        this.RemoveHandler( GridElement.VisibleChangedEventKey, value );
      }
    }
  }
}
