using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xceed.Grid;
using Xceed.Grid.Collections;

namespace Xceed.Editors
{
  /// <summary>
  /// A text box with a drop-down button that opens a ListBoxGrid holding the items of its data
  /// source. A picked item becomes the selected one, and its text, made from DisplayFormat
  /// (%Field% placeholders, %% for a %) or given by a QueryItemText handler, is shown.
  /// </summary>
  public class WinComboBox : WinTextBox
  {
    #region Private data members

    private ListBoxGrid m_listBoxGrid;
    private DropDownContainer m_dropDownContainer;
    private Button m_dropDownButton;
    /// <summary>
    /// Empty until UpdateColumnsWithNewDataBinding runs; items and the default text are built from
    /// these names.
    /// </summary>
    private ColumnInfo[] m_columns = new ColumnInfo[ 0 ];
    /// <summary>
    /// -1 means no item is selected.
    /// </summary>
    private int m_selectedIndex = -1;
    private string m_displayFormat;
    private string m_valueMember = string.Empty;
    private bool m_allowFreeText;
    private int m_maxDropDownItems = 8;
    private GripLocation m_dropDownGripLocation;
    private ColumnWidthAdjustment m_columnWidthAdjustment = ColumnWidthAdjustment.FitToItems;

    #endregion

    #region Constructors

    public WinComboBox()
    {
      m_listBoxGrid = new ListBoxGrid();
      m_dropDownContainer = new DropDownContainer( this, m_listBoxGrid );

      m_dropDownButton = new Button();
      m_dropDownButton.TabStop = false;
      m_dropDownButton.Paint += new PaintEventHandler( this.DropDownButton_Paint );
      m_dropDownButton.Click += new EventHandler( this.DropDownButton_Click );
      this.Controls.Add( m_dropDownButton );

      // Set through the property so the text area starts read-only.
      this.AllowFreeText = false;
    }

    #endregion

    #region Public properties

    [Category( "Data" )]
    [DefaultValue( null )]
    public object DataSource
    {
      get
      {
        return m_listBoxGrid.DataSource;
      }
      set
      {
        m_listBoxGrid.DataSource = value;
      }
    }

    [Category( "Data" )]
    [DefaultValue( "" )]
    public string DataMember
    {
      get
      {
        return m_listBoxGrid.DataMember;
      }
      set
      {
        m_listBoxGrid.DataMember = value;
      }
    }

    [Category( "Data" )]
    public string ValueMember
    {
      get
      {
        return m_valueMember;
      }
      set
      {
        // Null is stored as empty, which makes SelectedValue always null.
        m_valueMember = ( value == null ) ? string.Empty : value;
      }
    }

    /// <summary>
    /// The format of an item's text, null when unset: every column then, joined with ", ".
    /// </summary>
    [Category( "Appearance" )]
    [DefaultValue( null )]
    public string DisplayFormat
    {
      get
      {
        return m_displayFormat;
      }
      set
      {
        m_displayFormat = value;
      }
    }

    [Browsable( false )]
    public ColumnInfo[] Columns
    {
      get
      {
        return m_columns;
      }
    }

    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public ComboBoxItem SelectedItem
    {
      get
      {
        // GetItem builds a new ComboBoxItem on each read.
        return ( m_selectedIndex < 0 ) ? null : this.GetItem( m_selectedIndex );
      }
      set
      {
        // The item's Index is taken as a position in the current list.
        this.SetSelectedIndexCore( ( value == null ) ? -1 : value.Index );
      }
    }

    /// <summary>
    /// The ValueMember field of the selected item. Setting it selects the first item holding that
    /// value, or none.
    /// </summary>
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public object SelectedValue
    {
      get
      {
        // Without a ValueMember this is null, even with an item selected.
        if( ( m_selectedIndex < 0 ) || ( m_valueMember.Length == 0 ) )
          return null;

        return this.GetItemValue( m_selectedIndex, m_valueMember );
      }
      set
      {
        int index = -1;

        if( ( value != null ) && ( m_valueMember.Length > 0 ) )
        {
          int count = m_listBoxGrid.DataRows.Count;
          for( int i = 0; i < count; i++ )
          {
            // Equals compares boxed values by type, so a long 1 does not match an int cell holding
            // 1.
            if( value.Equals( this.GetItemValue( i, m_valueMember ) ) )
            {
              index = i;
              break;
            }
          }
        }

        // No match clears the selection and the text.
        this.SetSelectedIndexCore( index );
      }
    }

    /// <summary>
    /// Whether text that matches no item can be typed.
    /// </summary>
    [Category( "Behavior" )]
    [DefaultValue( false )]
    public bool AllowFreeText
    {
      get
      {
        return m_allowFreeText;
      }
      set
      {
        m_allowFreeText = value;
        this.TextBoxArea.ReadOnly = !value;
      }
    }

    [Category( "Behavior" )]
    [DefaultValue( 8 )]
    public int MaxDropDownItems
    {
      get
      {
        return m_maxDropDownItems;
      }
      set
      {
        m_maxDropDownItems = value;
      }
    }

    [Category( "Appearance" )]
    public GripLocation DropDownGripLocation
    {
      get
      {
        return m_dropDownGripLocation;
      }
      set
      {
        m_dropDownGripLocation = value;
      }
    }

    [Category( "Behavior" )]
    [DefaultValue( ColumnWidthAdjustment.FitToItems )]
    public ColumnWidthAdjustment ColumnWidthAdjustment
    {
      get
      {
        return m_columnWidthAdjustment;
      }
      set
      {
        m_columnWidthAdjustment = value;
      }
    }

    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public bool DroppedDown
    {
      get
      {
        return m_dropDownContainer.Visible;
      }
      set
      {
        // Setting the current state again does nothing.
        if( value == m_dropDownContainer.Visible )
          return;

        if( !value )
        {
          m_dropDownContainer.Hide();
          return;
        }

        // The list opens on the selected item; the current row only feeds the selection back
        // once the list is shown.
        DataRowList rows = m_listBoxGrid.DataRows;
        // An index beyond the rows, from a list that shrank, opens with no row selected.
        DataRow row = ( ( m_selectedIndex < 0 ) || ( m_selectedIndex >= rows.Count ) ) ? null : rows[ m_selectedIndex ];

        m_listBoxGrid.CurrentRow = row;
        m_listBoxGrid.SelectedRows.Clear();
        if( row != null )
          m_listBoxGrid.SelectedRows.Add( row );

        // No more than the items' height is offered, nor more than the room below the control.
        int room = Screen.FromControl( this ).WorkingArea.Bottom - this.PointToScreen( new Point( 0, this.Height ) ).Y;
        m_dropDownContainer.DropDown( Math.Min( room, rows.Count * m_listBoxGrid.DataRowTemplate.Height ) );
      }
    }

    [Browsable( false )]
    public GridControl DropDownControl
    {
      get
      {
        return m_listBoxGrid;
      }
    }

    #endregion

    #region Public events

    [Category( "Property Changed" )]
    public event EventHandler DataSourceChanged
    {
      add
      {
        this.Events.AddHandler( DataSourceChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( DataSourceChangedEventKey, value );
      }
    }

    [Category( "Property Changed" )]
    public event EventHandler DataMemberChanged
    {
      add
      {
        this.Events.AddHandler( DataMemberChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( DataMemberChangedEventKey, value );
      }
    }

    /// <summary>
    /// Raised for an item's text; a handler that sets Text replaces the DisplayFormat text.
    /// </summary>
    public event EventHandler<QueryItemTextEventArgs> QueryItemText;

    #endregion

    #region Public methods

    public void SetDataBinding( object dataSource, string dataMember )
    {
      // The grid binds once, to the new pair.
      m_listBoxGrid.BeginInit();
      m_listBoxGrid.DataSource = dataSource;
      m_listBoxGrid.DataMember = dataMember;
      m_listBoxGrid.EndInit();
    }

    public void ResetValueMember()
    {
      m_valueMember = string.Empty;
    }

    public void ResetDisplayFormat()
    {
      m_displayFormat = null;
    }

    #endregion

    #region Internal methods

    internal bool GetDesignMode()
    {
      return this.DesignMode;
    }

    internal void UpdateColumnsWithNewDataBinding()
    {
      ColumnList columns = m_listBoxGrid.Columns;
      ColumnInfo[] infos = new ColumnInfo[ columns.Count ];

      for( int i = 0; i < infos.Length; i++ )
      {
        // Only field names are taken, in the grid's column order.
        infos[ i ] = new ColumnInfo( columns[ i ].FieldName );
      }

      m_columns = infos;
    }

    /// <summary>
    /// Selects the item at index, or none for -1, and shows its text.
    /// </summary>
    internal void SetSelectedIndexCore( int index )
    {
      m_selectedIndex = index;
      // Text always follows the selection; -1 empties it.
      this.Text = ( index < 0 ) ? string.Empty : this.GetItemText( index );
    }

    protected internal virtual void OnDataBindingChanged( EventArgs e )
    {
      // The old selected index means nothing in the new list.
      this.SetSelectedIndexCore( -1 );
    }

    protected internal virtual void OnDataSourceChanged( EventArgs e )
    {
      // Handlers live in Events under a static key, so each control holds its own list per event.
      EventHandler handler = (EventHandler)this.Events[ DataSourceChangedEventKey ];
      if( handler != null )
        handler( this, e );
    }

    protected internal virtual void OnDataMemberChanged( EventArgs e )
    {
      EventHandler handler = (EventHandler)this.Events[ DataMemberChangedEventKey ];
      if( handler != null )
        handler( this, e );
    }

    protected virtual void OnQueryItemText( QueryItemTextEventArgs e )
    {
      if( this.QueryItemText != null )
        this.QueryItemText( this, e );
    }

    #endregion

    #region Private methods

    private object GetItemValue( int index, string fieldName )
    {
      return m_listBoxGrid.DataRows[ index ].Cells[ fieldName ].Value;
    }

    private ComboBoxItem GetItem( int index )
    {
      // The values are in the order of m_columns, and empty when that array is.
      object[] values = new object[ m_columns.Length ];
      for( int i = 0; i < values.Length; i++ )
      {
        values[ i ] = this.GetItemValue( index, m_columns[ i ].Name );
      }

      return new ComboBoxItem( index, values );
    }

    private string GetItemText( int index )
    {
      string format = m_displayFormat;

      if( format == null )
      {
        // Columns Id and Name give "%Id%, %Name%".
        string[] names = new string[ m_columns.Length ];
        for( int i = 0; i < names.Length; i++ )
        {
          names[ i ] = "%" + m_columns[ i ].Name + "%";
        }

        format = string.Join( ", ", names );
      }

      // The handler sees the format that would otherwise be applied.
      QueryItemTextEventArgs e = new QueryItemTextEventArgs( this.GetItem( index ), format );
      this.OnQueryItemText( e );

      if( e.Text != null )
        return e.Text;

      // An unknown field is kept as written, so that a typo shows.
      return Regex.Replace( format, "%([^%]*)%", delegate( Match match )
      {
        // "%%" gives an empty name and so one %: "%Name% (100%%)" becomes "Fruit (100%)". An
        // unpaired % stays as it is.
        string name = match.Groups[ 1 ].Value;
        if( name.Length == 0 )
          return "%";

        if( m_listBoxGrid.Columns[ name ] == null )
          return match.Value;

        object value = this.GetItemValue( index, name );
        // A null value becomes empty text.
        return ( value == null ) ? string.Empty : value.ToString();
      } );
    }

    private void DropDownButton_Click( object sender, EventArgs e )
    {
      this.DroppedDown = !this.DroppedDown;
    }

    private void DropDownButton_Paint( object sender, PaintEventArgs e )
    {
      ControlPaint.DrawComboButton( e.Graphics, m_dropDownButton.ClientRectangle, ButtonState.Normal );
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// The drop-down button takes the right end of the text area, inside the border.
    /// </summary>
    protected override void OnLayout( LayoutEventArgs e )
    {
      base.OnLayout( e );

      // The base constructor lays out before the button exists.
      if( m_dropDownButton == null )
        return;

      Rectangle area = this.TextBoxArea.Bounds;
      // The right border width is also used as the top and bottom inset.
      int inset = this.ClientRectangle.Right - area.Right;
      // The button is as wide as a scroll bar, or the whole text area when that is narrower.
      int width = Math.Min( SystemInformation.VerticalScrollBarWidth, area.Width );

      // The height is never negative.
      m_dropDownButton.Bounds = new Rectangle( area.Right - width, inset, width, Math.Max( 0, this.ClientRectangle.Height - 2 * inset ) );
      this.TextBoxArea.Width = area.Width - width;
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        // Disposed here because it is not among the controls added in the constructor.
        m_dropDownContainer.Dispose();
      }

      base.Dispose( disposing );
    }

    #endregion

    #region Private keys

    private static readonly object DataSourceChangedEventKey = new object();
    private static readonly object DataMemberChangedEventKey = new object();

    #endregion
  }
}
