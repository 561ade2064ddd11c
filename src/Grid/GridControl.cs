using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid.Collections;
using Xceed.Grid.Viewers;
using Xceed.UI;

namespace Xceed.Grid
{
  /// <summary>
  /// A grid that shows the items of a list (DataSource and DataMember, through the BindingContext)
  /// as data rows, with a column per item property whose viewer paints its cells. The row selector
  /// pane is beside the rows; the mouse and keyboard select rows and move the current row. The grid
  /// scrolls by rows vertically and by pixels horizontally; fixed columns stay at the left. Its
  /// settings are kept in a keyed store while set, and an unset setting falls back to its
  /// Default... member.
  /// </summary>
  public class GridControl : Control, ICloneable, ISupportInitialize
  {
    #region Private fields

    private static readonly object ShowFocusRectanglePropertyKey = new object();
    private static readonly object AllowCellNavigationPropertyKey = new object();
    private static readonly object GridLineColorPropertyKey = new object();
    private static readonly object BorderStylePropertyKey = new object();
    private static readonly object InactiveSelectionBackColorPropertyKey = new object();
    private static readonly object InactiveSelectionForeColorPropertyKey = new object();
    private static readonly object ScrollBarsPropertyKey = new object();
    private static readonly object CanSelectPropertyKey = new object();
    private static readonly object ErrorBlinkStylePropertyKey = new object();
    private static readonly object ErrorBlinkRatePropertyKey = new object();
    private static readonly object ErrorBehaviorsPropertyKey = new object();
    private static readonly object ErrorIconPropertyKey = new object();
    private static readonly object ErrorBackColorPropertyKey = new object();
    private static readonly object ErrorForeColorPropertyKey = new object();
    private static readonly object ReadOnlyPropertyKey = new object();
    private static readonly object HideSelectionPropertyKey = new object();
    private static readonly object SingleClickEditPropertyKey = new object();
    private static readonly object SelectionModePropertyKey = new object();
    private static readonly object GripLocationPropertyKey = new object();
    private static readonly object ValueMemberPropertyKey = new object();
    private static readonly object ThemePropertyKey = new object();
    private static readonly object OverrideUIStylePropertyKey = new object();

    private static readonly object CurrentRowChangedEventKey = new object();
    private static readonly object DataSourceChangedEventKey = new object();
    private static readonly object DataMemberChangedEventKey = new object();
    private static readonly object DataBindingChangedEventKey = new object();
    private static readonly object DataRowsChangedEventKey = new object();
    private static readonly object ColumnAddedEventKey = new object();
    private static readonly object ColumnRemovedEventKey = new object();

    private HybridDictionary m_properties = new HybridDictionary();
    private RowSelectorPane m_rowSelectorPane;
    private FixedColumnSplitter m_fixedColumnSplitter;
    private GroupMargin m_sideMargin;
    private DataRow m_dataRowTemplate;
    private ColumnList m_columns;
    private DataRowList m_dataRows = new DataRowList();
    private SelectedRowList m_selectedRows;
    private ArrayList m_displayedRows = new ArrayList();
    private Row m_currentRow;
    private Row m_anchorRow;
    private Row m_hotRow;
    private Column m_currentColumn;

    private object m_dataSource;
    private string m_dataMember = string.Empty;
    private CurrencyManager m_currencyManager;
    private IBindingList m_bindingList;
    private int m_initCount;

    private VScrollBar m_vScrollBar = new VScrollBar();
    private HScrollBar m_hScrollBar = new HScrollBar();
    private int m_firstRowIndex;
    private int m_horizontalOffset;
    private int m_scrollingLeft;
    private Rectangle m_displayRectangle;
    private bool m_inLayout;

    #endregion Private fields

    #region Constructors

    public GridControl()
      : this( typeof( GridControl ), new RowSelectorPane(), new FixedColumnSplitter() )
    {
    }

    /// <summary>
    /// Builds a grid of the given type around the given row selector pane and fixed-column
    /// splitter, which subclasses supply to change their look.
    /// </summary>
    protected GridControl( Type gridType, RowSelectorPane rowSelectorPane, FixedColumnSplitter fixedColumnSplitter )
    {
      m_columns = new ColumnList( this );
      m_selectedRows = new SelectedRowList( this );
      m_rowSelectorPane = rowSelectorPane;
      m_rowSelectorPane.m_gridControl = this;
      m_fixedColumnSplitter = fixedColumnSplitter;
      m_fixedColumnSplitter.m_gridControl = this;
      m_sideMargin = new GridSideMargin();
      m_sideMargin.m_gridControl = this;
      m_dataRowTemplate = new DataRow();
      m_dataRowTemplate.m_gridControl = this;

      this.SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
        | ControlStyles.ResizeRedraw, true );
      this.SetStyle( ControlStyles.Selectable, this.CanSelect );
      this.BackColor = SystemColors.Window;

      m_vScrollBar.Visible = false;
      m_vScrollBar.TabStop = false;
      m_vScrollBar.Scroll += new ScrollEventHandler( this.VScrollBar_Scroll );
      m_hScrollBar.Visible = false;
      m_hScrollBar.TabStop = false;
      m_hScrollBar.Scroll += new ScrollEventHandler( this.HScrollBar_Scroll );
      this.Controls.Add( m_vScrollBar );
      this.Controls.Add( m_hScrollBar );
    }

    /// <summary>
    /// Copies the template's settings, panes, row template and columns, and binds to the same data
    /// through the same BindingContext when it has one. The copied columns raise no ColumnAdded;
    /// the selection and the current row are not copied.
    /// </summary>
    protected GridControl( GridControl template )
      : this( template.GetType(), ( RowSelectorPane )template.m_rowSelectorPane.CreateInstance( null ),
        template.m_fixedColumnSplitter.CreateInstance() )
    {
      foreach( DictionaryEntry entry in template.m_properties )
        m_properties[ entry.Key ] = entry.Value;

      this.SetStyle( ControlStyles.Selectable, this.CanSelect );
      this.Font = template.Font;
      this.ForeColor = template.ForeColor;
      this.BackColor = template.BackColor;
      this.Size = template.Size;

      m_sideMargin = template.m_sideMargin.CreateInstance( null );
      m_sideMargin.m_gridControl = this;
      m_dataRowTemplate = new DataRow( template.m_dataRowTemplate );
      m_dataRowTemplate.m_gridControl = this;

      foreach( Column column in template.m_columns )
        m_columns.Add( new Column( column ), false );

      m_dataSource = template.m_dataSource;
      m_dataMember = template.m_dataMember;

      if( template.BindingContext != null )
        this.BindingContext = template.BindingContext;
    }

    public virtual object Clone()
    {
      return new GridControl( this );
    }

    protected override void Dispose( bool disposing )
    {
      // Unhooks from the list so the list's handler no longer holds the grid.
      if( disposing && ( m_bindingList != null ) )
      {
        m_bindingList.ListChanged -= new ListChangedEventHandler( this.BindingList_ListChanged );
        m_bindingList = null;
      }

      base.Dispose( disposing );
    }

    protected override Size DefaultSize
    {
      get
      {
        return new Size( 240, 150 );
      }
    }

    #endregion Constructors

    #region Property store

    protected HybridDictionary Properties
    {
      get
      {
        return m_properties;
      }
    }

    /// <summary>
    /// The stored value, or null while it is unset.
    /// </summary>
    protected object GetPropertyValue( object key )
    {
      return m_properties[ key ];
    }

    protected bool IsPropertyDefined( object key )
    {
      return m_properties.Contains( key );
    }

    protected void RemovePropertyValue( object key )
    {
      m_properties.Remove( key );
    }

    /// <summary>
    /// A setting takes its default exactly while its key is absent. The Default... members are read
    /// on every get, so a subclass override applies to every grid that never set the value.
    /// </summary>
    private object GetSetting( object key, object defaultValue )
    {
      return m_properties.Contains( key ) ? m_properties[ key ] : defaultValue;
    }

    private void SetSetting( object key, object value )
    {
      m_properties[ key ] = value;
      this.Invalidate();
    }

    #endregion Property store

    #region Settings with defaults

    public bool ShowFocusRectangle
    {
      get
      {
        return ( bool )this.GetSetting( ShowFocusRectanglePropertyKey, this.DefaultShowFocusRectangle );
      }
      set
      {
        this.SetSetting( ShowFocusRectanglePropertyKey, value );
      }
    }

    protected internal virtual bool DefaultShowFocusRectangle
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// When true, the left and right keys move the current cell, which then gets the focus
    /// rectangle; otherwise the whole current row gets it.
    /// </summary>
    public bool AllowCellNavigation
    {
      get
      {
        return ( bool )this.GetSetting( AllowCellNavigationPropertyKey, this.DefaultAllowCellNavigation );
      }
      set
      {
        this.SetSetting( AllowCellNavigationPropertyKey, value );
      }
    }

    protected internal virtual bool DefaultAllowCellNavigation
    {
      get
      {
        return true;
      }
    }

    public Color GridLineColor
    {
      get
      {
        return ( Color )this.GetSetting( GridLineColorPropertyKey, this.DefaultGridLineColor );
      }
      set
      {
        this.SetSetting( GridLineColorPropertyKey, value );
      }
    }

    protected internal virtual Color DefaultGridLineColor
    {
      get
      {
        return SystemColors.Control;
      }
    }

    public BorderStyle BorderStyle
    {
      get
      {
        return ( BorderStyle )this.GetSetting( BorderStylePropertyKey, this.DefaultBorderStyle );
      }
      set
      {
        this.SetSetting( BorderStylePropertyKey, value );
      }
    }

    protected internal virtual BorderStyle DefaultBorderStyle
    {
      get
      {
        return BorderStyle.Fixed3D;
      }
    }

    /// <summary>
    /// The colors of the selected rows while the grid does not have the focus.
    /// </summary>
    public Color InactiveSelectionBackColor
    {
      get
      {
        return ( Color )this.GetSetting( InactiveSelectionBackColorPropertyKey, this.DefaultInactiveSelectionBackColor );
      }
      set
      {
        this.SetSetting( InactiveSelectionBackColorPropertyKey, value );
      }
    }

    protected internal virtual Color DefaultInactiveSelectionBackColor
    {
      get
      {
        return SystemColors.Control;
      }
    }

    public Color InactiveSelectionForeColor
    {
      get
      {
        return ( Color )this.GetSetting( InactiveSelectionForeColorPropertyKey, this.DefaultInactiveSelectionForeColor );
      }
      set
      {
        this.SetSetting( InactiveSelectionForeColorPropertyKey, value );
      }
    }

    protected internal virtual Color DefaultInactiveSelectionForeColor
    {
      get
      {
        return SystemColors.ControlText;
      }
    }

    public GridScrollBars ScrollBars
    {
      get
      {
        return ( GridScrollBars )this.GetSetting( ScrollBarsPropertyKey, this.DefaultScrollBars );
      }
      set
      {
        this.SetSetting( ScrollBarsPropertyKey, value );
      }
    }

    protected internal virtual GridScrollBars DefaultScrollBars
    {
      get
      {
        return GridScrollBars.Both;
      }
    }

    /// <summary>
    /// Whether the grid takes the focus, from the keyboard or when clicked.
    /// </summary>
    public new bool CanSelect
    {
      get
      {
        return ( bool )this.GetSetting( CanSelectPropertyKey, this.DefaultCanSelect );
      }
      set
      {
        // Unlike the other setters this does not repaint. Instead it keeps the Selectable style,
        // which decides whether the grid takes the focus, in step with the setting.
        m_properties[ CanSelectPropertyKey ] = value;
        this.SetStyle( ControlStyles.Selectable, value );
      }
    }

    protected virtual bool DefaultCanSelect
    {
      get
      {
        return true;
      }
    }

    #endregion Settings with defaults

    #region Other settings

    public ErrorBlinkStyle ErrorBlinkStyle
    {
      get
      {
        return ( ErrorBlinkStyle )this.GetSetting( ErrorBlinkStylePropertyKey, ErrorBlinkStyle.BlinkIfDifferentError );
      }
      set
      {
        this.SetSetting( ErrorBlinkStylePropertyKey, value );
      }
    }

    public int ErrorBlinkRate
    {
      get
      {
        return ( int )this.GetSetting( ErrorBlinkRatePropertyKey, 250 );
      }
      set
      {
        this.SetSetting( ErrorBlinkRatePropertyKey, value );
      }
    }

    public ErrorBehaviors ErrorBehaviors
    {
      get
      {
        return ( ErrorBehaviors )this.GetSetting( ErrorBehaviorsPropertyKey, ErrorBehaviors.All );
      }
      set
      {
        this.SetSetting( ErrorBehaviorsPropertyKey, value );
      }
    }

    public Icon ErrorIcon
    {
      get
      {
        return ( Icon )this.GetSetting( ErrorIconPropertyKey, SystemIcons.Error );
      }
      set
      {
        this.SetSetting( ErrorIconPropertyKey, value );
      }
    }

    public Color ErrorBackColor
    {
      get
      {
        return ( Color )this.GetSetting( ErrorBackColorPropertyKey, Color.Empty );
      }
      set
      {
        this.SetSetting( ErrorBackColorPropertyKey, value );
      }
    }

    public Color ErrorForeColor
    {
      get
      {
        return ( Color )this.GetSetting( ErrorForeColorPropertyKey, Color.Empty );
      }
      set
      {
        this.SetSetting( ErrorForeColorPropertyKey, value );
      }
    }

    public bool ReadOnly
    {
      get
      {
        return ( bool )this.GetSetting( ReadOnlyPropertyKey, false );
      }
      set
      {
        this.SetSetting( ReadOnlyPropertyKey, value );
      }
    }

    /// <summary>
    /// When true, the selection is not shown while the grid does not have the focus.
    /// </summary>
    public bool HideSelection
    {
      get
      {
        return ( bool )this.GetSetting( HideSelectionPropertyKey, false );
      }
      set
      {
        this.SetSetting( HideSelectionPropertyKey, value );
      }
    }

    public bool SingleClickEdit
    {
      get
      {
        return ( bool )this.GetSetting( SingleClickEditPropertyKey, false );
      }
      set
      {
        this.SetSetting( SingleClickEditPropertyKey, value );
      }
    }

    /// <summary>
    /// One: a click or a key selects the row alone. MultiSimple: a click toggles the row.
    /// MultiExtended: Control toggles and Shift selects from the last row picked. None: no selection.
    /// </summary>
    public SelectionMode SelectionMode
    {
      get
      {
        return ( SelectionMode )this.GetSetting( SelectionModePropertyKey, SelectionMode.One );
      }
      set
      {
        this.SetSetting( SelectionModePropertyKey, value );
      }
    }

    public GripLocation GripLocation
    {
      get
      {
        return ( GripLocation )this.GetSetting( GripLocationPropertyKey, GripLocation.None );
      }
      set
      {
        this.SetSetting( GripLocationPropertyKey, value );
      }
    }

    public string ValueMember
    {
      get
      {
        return ( string )this.GetSetting( ValueMemberPropertyKey, string.Empty );
      }
      set
      {
        this.SetSetting( ValueMemberPropertyKey, ( value == null ) ? string.Empty : value );
      }
    }

    /// <summary>
    /// The theme the elements draw with; null goes back to the classic theme.
    /// </summary>
    public Theme Theme
    {
      get
      {
        return ( Theme )this.GetSetting( ThemePropertyKey, ThemeCache.WindowsClassic );
      }
      set
      {
        // Removing the key rather than storing null lets the getter fall back to the classic
        // theme.
        if( value == null )
          m_properties.Remove( ThemePropertyKey );
        else
          m_properties[ ThemePropertyKey ] = value;

        this.Invalidate();
      }
    }

    /// <summary>
    /// When true, the elements paint plainly with their colors instead of through the theme.
    /// </summary>
    public bool OverrideUIStyle
    {
      get
      {
        return ( bool )this.GetSetting( OverrideUIStylePropertyKey, false );
      }
      set
      {
        this.SetSetting( OverrideUIStylePropertyKey, value );
      }
    }

    #endregion Other settings

    #region Elements

    public RowSelectorPane RowSelectorPane
    {
      get
      {
        return m_rowSelectorPane;
      }
    }

    public FixedColumnSplitter FixedColumnSplitter
    {
      get
      {
        return m_fixedColumnSplitter;
      }
    }

    public GroupMargin SideMargin
    {
      get
      {
        return m_sideMargin;
      }
    }

    /// <summary>
    /// The row the data rows are copied from when they are made, for their height and colors.
    /// </summary>
    public DataRow DataRowTemplate
    {
      get
      {
        return m_dataRowTemplate;
      }
    }

    public ColumnList Columns
    {
      get
      {
        return m_columns;
      }
    }

    public DataRowList DataRows
    {
      get
      {
        return m_dataRows;
      }
    }

    public SelectedRowList SelectedRows
    {
      get
      {
        return m_selectedRows;
      }
    }

    /// <summary>
    /// The data row whose details this grid shows. The grid shows no detail grids, so it is always
    /// the root grid, with no parent row.
    /// </summary>
    public DataRow ParentDataRow
    {
      get
      {
        return null;
      }
    }

    public Row CurrentRow
    {
      get
      {
        return m_currentRow;
      }
      set
      {
        if( value == m_currentRow )
          return;

        m_currentRow = value;

        DataRow dataRow = value as DataRow;

        if( dataRow != null )
          this.EnsureVisible( dataRow.Index );

        this.Invalidate();
        this.OnCurrentRowChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// The rows shown at this moment, from the top.
    /// </summary>
    public ReadOnlyVisualGridElementList GetDisplayedRows()
    {
      this.LayoutGrid();
      return new ReadOnlyVisualGridElementList( m_displayedRows );
    }

    /// <summary>
    /// The cell or row selector at the point, in client coordinates; null elsewhere, including
    /// the empty part of a row right of its last column.
    /// </summary>
    public VisualGridElement GetVisualGridElementAtPoint( int x, int y )
    {
      this.LayoutGrid();

      foreach( DataRow row in m_displayedRows )
      {
        if( row.RowSelector.Bounds.Contains( x, y ) )
          return row.RowSelector;

        foreach( Cell cell in row.Cells )
        {
          // A scrolling column's cell that has scrolled left of m_scrollingLeft lies under the
          // fixed columns. It is skipped there, so the fixed cell or nothing is found instead.
          if( cell.Bounds.Contains( x, y ) && ( cell.ParentColumn.Fixed || ( x >= m_scrollingLeft ) ) )
            return cell;
        }
      }

      return null;
    }

    /// <summary>
    /// The area of the rows: the client area less the border and the scroll bars.
    /// </summary>
    public override Rectangle DisplayRectangle
    {
      get
      {
        // m_columns is assigned in the constructor body, after the base Control constructor has
        // run. Overrides called from that constructor therefore see it null and must not lay out.
        if( m_columns == null )
          return base.DisplayRectangle;

        this.LayoutGrid();
        return m_displayRectangle;
      }
    }

    #endregion Elements

    #region Data binding

    [DefaultValue( null )]
    [TypeConverter( "System.Windows.Forms.Design.DataSourceConverter, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" )]
    public object DataSource
    {
      get
      {
        return m_dataSource;
      }
      set
      {
        if( value == m_dataSource )
          return;

        m_dataSource = value;
        this.UpdateDataBinding();
        this.OnDataSourceChanged( EventArgs.Empty );
      }
    }

    [DefaultValue( "" )]
    public string DataMember
    {
      get
      {
        return m_dataMember;
      }
      set
      {
        // Null is stored as empty, so null and "" count as the same member and do not rebind.
        if( value == null )
          value = string.Empty;

        if( value == m_dataMember )
          return;

        m_dataMember = value;
        this.UpdateDataBinding();
        this.OnDataMemberChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// True between BeginInit and the matching EndInit; the data is bound at the end.
    /// </summary>
    [Browsable( false )]
    public bool InBatchInitialization
    {
      get
      {
        return ( m_initCount > 0 );
      }
    }

    public virtual void BeginInit()
    {
      m_initCount++;
    }

    public virtual void EndInit()
    {
      // An unmatched EndInit does not go below zero. Binding runs only when the outermost EndInit
      // is reached; for example, after two BeginInit calls the first EndInit still leaves the grid
      // in batch mode.
      if( m_initCount > 0 )
        m_initCount--;

      this.UpdateDataBinding();
    }

    internal object GetDataItem( int index )
    {
      // Returns null when unbound or when the index is out of the list's range.
      if( ( m_currencyManager == null ) || ( index < 0 ) || ( index >= m_currencyManager.Count ) )
        return null;

      return m_currencyManager.List[ index ];
    }

    protected override void OnBindingContextChanged( EventArgs e )
    {
      base.OnBindingContextChanged( e );
      this.UpdateDataBinding();
    }

    /// <summary>
    /// A form makes its BindingContext only when asked for it, so the grid asks when it is put on
    /// one; that is also where it leaves its data when taken off.
    /// </summary>
    protected override void OnParentChanged( EventArgs e )
    {
      base.OnParentChanged( e );
      this.UpdateDataBinding();
    }

    /// <summary>
    /// Binds to the list that the BindingContext gives for the DataSource and DataMember; without
    /// a BindingContext (before the grid is on a form) the grid stays empty until it gets one.
    /// </summary>
    private void UpdateDataBinding()
    {
      if( ( m_columns == null ) || this.InBatchInitialization )
        return;

      CurrencyManager manager = null;

      if( ( m_dataSource != null ) && ( this.BindingContext != null ) )
        manager = this.BindingContext[ m_dataSource, m_dataMember ] as CurrencyManager;

      // Returns when the list is unchanged. This method runs on every parent, BindingContext and
      // init change, and rebinding would rebuild the rows and raise DataBindingChanged each time.
      if( manager == m_currencyManager )
        return;

      // Unhooks the old list before switching, so a list that is no longer shown cannot update the
      // grid.
      if( m_bindingList != null )
        m_bindingList.ListChanged -= new ListChangedEventHandler( this.BindingList_ListChanged );

      m_currencyManager = manager;
      // A list that is not an IBindingList sends no changes. Its rows then change only when the
      // grid is bound again.
      m_bindingList = ( manager == null ) ? null : manager.List as IBindingList;

      if( m_bindingList != null )
        m_bindingList.ListChanged += new ListChangedEventHandler( this.BindingList_ListChanged );

      // The columns come first, because the new rows build a cell for each column.
      this.UpdateColumns();
      this.UpdateDataRows();
      this.OnDataBindingChanged( EventArgs.Empty );
    }

    /// <summary>
    /// Keeps the columns when they already show the list's fields in order, so their settings
    /// survive a new BindingContext; otherwise makes a column per field.
    /// </summary>
    private void UpdateColumns()
    {
      PropertyDescriptorCollection properties = ( m_currencyManager == null )
        ? new PropertyDescriptorCollection( null ) : m_currencyManager.GetItemProperties();
      // The columns are kept only when the names match one for one and in order. Only the
      // descriptors are replaced then. Without a currency manager, the empty collection removes
      // every column.
      bool sameFields = ( properties.Count == m_columns.Count );

      for( int i = 0; sameFields && ( i < properties.Count ); i++ )
        sameFields = ( m_columns[ i ].FieldName == properties[ i ].Name );

      if( sameFields )
      {
        for( int i = 0; i < properties.Count; i++ )
          m_columns[ i ].PropertyDescriptor = properties[ i ];

        return;
      }

      while( m_columns.Count > 0 )
        m_columns.Remove( m_columns[ m_columns.Count - 1 ] );

      foreach( PropertyDescriptor property in properties )
        m_columns.Add( new Column( property ) );
    }

    /// <summary>
    /// Makes as many data rows as the list has items. Rows keep their index, and the cells read
    /// their values from the item at that index, so the rows left in place show the new items.
    /// </summary>
    private void UpdateDataRows()
    {
      int count = ( m_currencyManager == null ) ? 0 : m_currencyManager.Count;
      bool currentRemoved = false;

      while( m_dataRows.Count > count )
      {
        DataRow row = m_dataRows[ m_dataRows.Count - 1 ];

        m_dataRows.RemoveAt( m_dataRows.Count - 1 );
        m_selectedRows.Remove( row );
        // The current row is cleared once, after the loop, so CurrentRowChanged is raised at most
        // once however many rows go.
        currentRemoved |= ( row == m_currentRow );
      }

      while( m_dataRows.Count < count )
      {
        DataRow row = new DataRow( m_dataRowTemplate );

        row.m_gridControl = this;
        row.RowSelector.m_gridControl = this;
        row.SetIndex( m_dataRows.Count );

        foreach( Column column in m_columns )
          row.Cells.Add( new Cell( row, column ) );

        m_dataRows.Add( row );
      }

      if( currentRemoved )
        this.CurrentRow = null;

      this.Invalidate();
      this.OnDataRowsChanged( EventArgs.Empty );
    }

    private void BindingList_ListChanged( object sender, ListChangedEventArgs e )
    {
      switch( e.ListChangedType )
      {
        case ListChangedType.PropertyDescriptorAdded:
        case ListChangedType.PropertyDescriptorDeleted:
        case ListChangedType.PropertyDescriptorChanged:
          this.UpdateColumns();
          this.Invalidate();
          break;
        // The cells read their values from the items by index, so a changed item needs only a
        // repaint. Added, deleted, moved and reset items go through UpdateDataRows, which matches
        // the row count and repaints.
        case ListChangedType.ItemChanged:
          this.Invalidate();
          break;
        default:
          this.UpdateDataRows();
          break;
      }
    }

    #endregion Data binding

    #region Layout

    private int BorderWidth
    {
      get
      {
        // Fixed3D draws a 2 pixel sunken border and FixedSingle 1 pixel, so the display area is
        // inset by that much.
        switch( this.BorderStyle )
        {
          case BorderStyle.Fixed3D:
            return 2;
          case BorderStyle.FixedSingle:
            return 1;
        }

        return 0;
      }
    }

    /// <summary>
    /// Places the scroll bars and gives the displayed rows, their selectors and cells their bounds
    /// (the others get empty bounds). From left to right: the side margin, the row selector pane,
    /// the fixed columns, the splitter, then the scrolling columns, shifted by the horizontal offset.
    /// </summary>
    private void LayoutGrid()
    {
      // Setting the scroll bars' bounds and visibility below can lead back here, for example
      // through DisplayRectangle. The flag makes such a nested call return instead of clearing
      // m_displayedRows while this layout fills it.
      if( m_inLayout || ( m_columns == null ) )
        return;

      m_inLayout = true;

      try
      {
        foreach( DataRow row in m_displayedRows )
        {
          row.SetBounds( Rectangle.Empty );
          row.RowSelector.SetBounds( Rectangle.Empty );

          foreach( Cell cell in row.Cells )
            cell.SetBounds( Rectangle.Empty );
        }

        m_displayedRows.Clear();

        Rectangle display = this.ClientRectangle;
        display.Inflate( -this.BorderWidth, -this.BorderWidth );

        ArrayList fixedColumns = m_columns.GetPaintableColumns( true );
        ArrayList scrollingColumns = m_columns.GetPaintableColumns( false );
        int sideWidth = m_sideMargin.GetPaintable() ? m_sideMargin.Width : 0;
        int paneWidth = m_rowSelectorPane.GetPaintable() ? m_rowSelectorPane.Width : 0;
        int splitterWidth = ( ( fixedColumns.Count > 0 ) && m_fixedColumnSplitter.Visible ) ? m_fixedColumnSplitter.Width : 0;
        int fixedWidth = sideWidth + paneWidth + splitterWidth;
        int scrollingWidth = 0;
        int rowsHeight = 0;

        foreach( Column column in fixedColumns )
          fixedWidth += column.Width;

        foreach( Column column in scrollingColumns )
          scrollingWidth += column.Width;

        foreach( DataRow row in m_dataRows )
          rowsHeight += row.Height;

        GridScrollBars scrollBars = this.ScrollBars;
        // Whether the vertical bar is needed is decided first, against the full height. The
        // horizontal bar is then judged against the width left beside it. If the horizontal bar
        // appears, the vertical one is checked again against the height left above it, because
        // either bar can make the other necessary.
        bool vertical = ( ( scrollBars & GridScrollBars.Vertical ) != 0 ) && ( rowsHeight > display.Height );
        bool horizontal = ( ( scrollBars & GridScrollBars.Horizontal ) != 0 )
          && ( fixedWidth + scrollingWidth > display.Width - ( vertical ? SystemInformation.VerticalScrollBarWidth : 0 ) );

        if( horizontal && !vertical )
          vertical = ( ( scrollBars & GridScrollBars.Vertical ) != 0 ) && ( rowsHeight > display.Height - SystemInformation.HorizontalScrollBarHeight );

        int barWidth = vertical ? SystemInformation.VerticalScrollBarWidth : 0;
        int barHeight = horizontal ? SystemInformation.HorizontalScrollBarHeight : 0;

        m_vScrollBar.Bounds = new Rectangle( display.Right - barWidth, display.Top, barWidth, display.Height - barHeight );
        m_vScrollBar.Visible = vertical;
        m_hScrollBar.Bounds = new Rectangle( display.Left, display.Bottom - barHeight, display.Width - barWidth, barHeight );
        m_hScrollBar.Visible = horizontal;
        display.Width -= barWidth;
        display.Height -= barHeight;
        m_displayRectangle = display;

        // The first row can go down to the one that starts the last full page.
        int count = m_dataRows.Count;
        int lastFirstRow = count;
        int room = display.Height;

        // Walks up from the last row while whole rows still fit, to find the highest first row
        // that still fills the page. For example, with ten rows 20 pixels high and 50 pixels of
        // room, rows 9 and 8 fit and row 7 does not, so lastFirstRow is 8. LargeChange is then 10
        // - 8 = 2, and with Maximum 9 the bar's top value is 9 - 2 + 1 = 8, the same row. With no
        // rows, everything clamps to 0 and LargeChange to 1.
        while( ( lastFirstRow > 0 ) && ( room >= m_dataRows[ lastFirstRow - 1 ].Height ) )
        {
          lastFirstRow--;
          room -= m_dataRows[ lastFirstRow ].Height;
        }

        lastFirstRow = Math.Max( 0, Math.Min( lastFirstRow, count - 1 ) );
        m_firstRowIndex = Math.Max( 0, Math.Min( m_firstRowIndex, lastFirstRow ) );
        m_vScrollBar.Maximum = Math.Max( 0, count - 1 );
        m_vScrollBar.LargeChange = Math.Max( 1, count - lastFirstRow );
        m_vScrollBar.Value = m_firstRowIndex;

        int scrollingArea = Math.Max( 0, display.Width - fixedWidth );

        // The offset can go up to the width that does not fit, and Maximum and LargeChange are set
        // so the scroll bar stops at the same value. For example, 300 pixels of scrolling columns
        // in a 200 pixel area give offsets from 0 to 100.
        m_horizontalOffset = Math.Max( 0, Math.Min( m_horizontalOffset, scrollingWidth - scrollingArea ) );
        m_hScrollBar.Maximum = Math.Max( 0, scrollingWidth - 1 );
        m_hScrollBar.LargeChange = Math.Max( 1, scrollingArea );
        m_hScrollBar.Value = m_horizontalOffset;
        m_scrollingLeft = display.Left + fixedWidth;

        int rowsBottom = display.Top;

        for( int i = m_firstRowIndex; ( i < count ) && ( rowsBottom < display.Bottom ); i++ )
        {
          DataRow row = m_dataRows[ i ];

          if( !row.Visible )
            continue;

          int height = row.Height;
          int x = display.Left + sideWidth;

          if( paneWidth > 0 )
            row.RowSelector.SetBounds( new Rectangle( x, rowsBottom, paneWidth, height ) );

          x += paneWidth;
          row.SetBounds( new Rectangle( x, rowsBottom, display.Right - x, height ) );

          foreach( Column column in fixedColumns )
          {
            // Cells are found by their column's position in Columns, so a row's Cells must stay in
            // the order of Columns. UpdateDataRows builds them in that order.
            row.Cells[ m_columns.IndexOf( column ) ].SetBounds( new Rectangle( x, rowsBottom, column.Width, height ) );
            x += column.Width;
          }

          // Scrolling columns start after the splitter, shifted left by the horizontal offset.
          // Their cells may therefore start left of m_scrollingLeft; painting clips them, and hit
          // testing skips them.
          x += splitterWidth - m_horizontalOffset;

          foreach( Column column in scrollingColumns )
          {
            row.Cells[ m_columns.IndexOf( column ) ].SetBounds( new Rectangle( x, rowsBottom, column.Width, height ) );
            x += column.Width;
          }

          m_displayedRows.Add( row );
          rowsBottom += height;
        }

        m_sideMargin.SetBounds( new Rectangle( display.Left, display.Top, sideWidth, display.Height ) );
        m_rowSelectorPane.SetBounds( new Rectangle( display.Left + sideWidth, display.Top, paneWidth, display.Height ) );
        // The splitter stops below the last displayed row instead of running the full height.
        m_fixedColumnSplitter.SetBounds( new Rectangle( m_scrollingLeft - splitterWidth, display.Top, splitterWidth,
          rowsBottom - display.Top ) );
      }
      finally
      {
        m_inLayout = false;
      }
    }

    /// <summary>
    /// Scrolls as little as needed to show the data row at the index whole.
    /// </summary>
    private void EnsureVisible( int index )
    {
      this.LayoutGrid();

      if( index < m_firstRowIndex )
      {
        m_firstRowIndex = index;
        return;
      }

      int height = 0;

      for( int i = index; i >= m_firstRowIndex; i-- )
      {
        height += m_dataRows[ i ].Height;

        if( height > m_displayRectangle.Height )
        {
          // i is the first row from the bottom that no longer fits, so the page starts on the row
          // after it. It never starts past the index itself, so a row taller than the display is
          // shown from its top. For example, with rows 20 pixels high, 50 pixels of room, the
          // first row at 0 and index 5: rows 5 and 4 make 40, row 3 makes 60, and the first row
          // becomes 4. The next layout clamps the value.
          m_firstRowIndex = Math.Min( i + 1, index );
          return;
        }
      }
    }

    private void VScrollBar_Scroll( object sender, ScrollEventArgs e )
    {
      // The value is clamped by the next layout.
      m_firstRowIndex = e.NewValue;
      this.Invalidate();
    }

    private void HScrollBar_Scroll( object sender, ScrollEventArgs e )
    {
      m_horizontalOffset = e.NewValue;
      this.Invalidate();
    }

    #endregion Layout

    #region Painting

    protected override void OnPaint( PaintEventArgs e )
    {
      this.LayoutGrid();

      Graphics graphics = e.Graphics;
      Rectangle display = m_displayRectangle;

      using( SolidBrush brush = new SolidBrush( this.BackColor ) )
      {
        graphics.FillRectangle( brush, this.ClientRectangle );
      }

      if( this.BorderStyle == BorderStyle.Fixed3D )
        ControlPaint.DrawBorder3D( graphics, this.ClientRectangle, Border3DStyle.Sunken );
      else if( this.BorderStyle == BorderStyle.FixedSingle )
        ControlPaint.DrawBorder( graphics, this.ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid );

      // Neither bar covers the square where they meet, so it is filled by hand.
      if( m_vScrollBar.Visible && m_hScrollBar.Visible )
      {
        graphics.FillRectangle( SystemBrushes.Control, m_vScrollBar.Left, m_hScrollBar.Top, m_vScrollBar.Width, m_hScrollBar.Height );
      }

      graphics.SetClip( display );

      if( m_sideMargin.GetPaintable() )
        m_sideMargin.PaintBackground( this.CreatePaintArgs( graphics, m_sideMargin, m_sideMargin.Bounds, false ) );

      if( m_rowSelectorPane.GetPaintable() )
        m_rowSelectorPane.PaintBackground( this.CreatePaintArgs( graphics, m_rowSelectorPane, m_rowSelectorPane.Bounds, false ) );

      using( Pen gridLinePen = new Pen( this.GridLineColor ) )
      {
        foreach( DataRow row in m_displayedRows )
          this.PaintRow( graphics, row, display, gridLinePen );
      }

      // PaintRow leaves the clip set to the last cell, so it goes back to the whole display before
      // the splitter and the focus rectangle are drawn over the rows.
      graphics.SetClip( display );

      if( m_fixedColumnSplitter.Bounds.Width > 0 )
        m_fixedColumnSplitter.PaintBackground( this.CreatePaintArgs( graphics, m_fixedColumnSplitter, m_fixedColumnSplitter.Bounds, false ) );

      if( this.Focused && this.ShowFocusRectangle && ( m_currentRow != null ) && !m_currentRow.Bounds.IsEmpty )
        ControlPaint.DrawFocusRectangle( graphics, this.GetFocusBounds() );

      graphics.ResetClip();
      base.OnPaint( e );
    }

    private void PaintRow( Graphics graphics, DataRow row, Rectangle display, Pen gridLinePen )
    {
      bool selected = m_selectedRows.Contains( row );
      Rectangle selectorBounds = row.RowSelector.Bounds;

      if( !selectorBounds.IsEmpty )
      {
        graphics.SetClip( display );
        row.RowSelector.PaintImage( graphics, selectorBounds, m_rowSelectorPane, row == m_currentRow, selected );

        if( ( row == m_hotRow ) && m_rowSelectorPane.HotTracking )
          m_rowSelectorPane.PaintHotState( this.CreatePaintArgs( graphics, m_rowSelectorPane, selectorBounds, false ) );
      }

      Rectangle scrollingArea = Rectangle.FromLTRB( m_scrollingLeft, display.Top, display.Right, display.Bottom );

      foreach( Cell cell in row.Cells )
      {
        Rectangle bounds = cell.Bounds;

        if( bounds.IsEmpty )
          continue;

        // Scrolling cells are clipped to the area right of the fixed part, so a cell scrolled
        // partly under the fixed columns never paints over them or the splitter.
        graphics.SetClip( Rectangle.Intersect( bounds, cell.ParentColumn.Fixed ? display : scrollingArea ) );

        StatelessVisualGridElementStyle style = this.CreateStyle( cell, selected );
        Borders borders = cell.Borders;
        Rectangle content = Rectangle.FromLTRB( bounds.Left + borders.Left, bounds.Top + borders.Top,
          bounds.Right - borders.Right, bounds.Bottom - borders.Bottom );

        cell.PaintBackground( new CellViewerPaintEventArgs( cell, graphics, bounds.Location, this.ClientRectangle, bounds, style, borders.Bottom, false ) );
        cell.ParentColumn.CellViewerManager.Paint( new CellViewerPaintEventArgs( cell, graphics, content.Location, this.ClientRectangle, content, style, borders.Bottom, false ) );

        // Grid lines are drawn inside the cell's own bounds, on its last column and row of pixels,
        // after the viewer has painted.
        if( borders.Right > 0 )
          graphics.DrawLine( gridLinePen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1 );

        if( borders.Bottom > 0 )
          graphics.DrawLine( gridLinePen, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1 );
      }
    }

    /// <summary>
    /// The element's colors, font and UI style; a selected row's cells take the selection colors
    /// (the inactive ones while the grid has no focus), unless HideSelection hides them.
    /// </summary>
    private StatelessVisualGridElementStyle CreateStyle( VisualGridElement element, bool selected )
    {
      StatelessVisualGridElementStyle style = new StatelessVisualGridElementStyle();

      style.BackColor = element.BackColor;
      style.ForeColor = element.ForeColor;
      style.Font = element.Font;
      style.OverrideUIStyle = element.OverrideUIStyle;

      // Selected rows keep the selection colors while the grid has the focus or HideSelection is
      // off. The system highlight is used when focused, the Inactive... colors otherwise.
      if( selected && ( this.Focused || !this.HideSelection ) )
      {
        style.BackColor = this.Focused ? SystemColors.Highlight : this.InactiveSelectionBackColor;
        style.ForeColor = this.Focused ? SystemColors.HighlightText : this.InactiveSelectionForeColor;
      }

      return style;
    }

    private GridPaintEventArgs CreatePaintArgs( Graphics graphics, VisualGridElement element, Rectangle bounds, bool selected )
    {
      // Panes and the splitter are always styled as not selected.
      return new GridPaintEventArgs( graphics, bounds.Location, this.ClientRectangle, bounds, this.CreateStyle( element, selected ), 0, false );
    }

    /// <summary>
    /// The current cell with cell navigation, else the current row.
    /// </summary>
    private Rectangle GetFocusBounds()
    {
      DataRow row = m_currentRow as DataRow;
      int index = m_columns.IndexOf( m_currentColumn );

      // A cell whose bounds are empty, because its column is not laid out, falls back to the whole
      // row. OnPaint calls this only when the current row is displayed.
      if( this.AllowCellNavigation && ( row != null ) && ( index >= 0 ) && !row.Cells[ index ].Bounds.IsEmpty )
        return row.Cells[ index ].Bounds;

      return m_currentRow.Bounds;
    }

    protected override void OnGotFocus( EventArgs e )
    {
      base.OnGotFocus( e );
      this.Invalidate();
    }

    protected override void OnLostFocus( EventArgs e )
    {
      base.OnLostFocus( e );
      this.Invalidate();
    }

    #endregion Painting

    #region Mouse and keyboard

    /// <summary>
    /// A press on the bottom edge of a row selector starts resizing its row, when the pane allows
    /// it; a press on a cell or row selector selects the row and makes it current.
    /// </summary>
    protected override void OnMouseDown( MouseEventArgs e )
    {
      base.OnMouseDown( e );

      // The grid takes the focus before the button test, so a right click also focuses it.
      if( this.CanSelect )
        this.Focus();

      if( e.Button != MouseButtons.Left )
        return;

      VisualGridElement element = this.GetVisualGridElementAtPoint( e.X, e.Y );
      RowSelector selector = element as RowSelector;
      Cell cell = element as Cell;

      // The resize edge wins over selection. The press captures the mouse, so moves and the
      // release still arrive when the pointer leaves the grid.
      if( this.IsOnResizeEdge( selector, e.Y ) )
      {
        m_rowSelectorPane.RowToResize = selector.Row;
        this.Capture = true;
        return;
      }

      Row row = ( cell != null ) ? cell.ParentRow : ( ( selector != null ) ? selector.Row : null );

      if( row == null )
        return;

      if( cell != null )
        m_currentColumn = cell.ParentColumn;

      // Selects before making the row current, so CurrentRowChanged handlers see the new
      // selection.
      this.SelectRow( row, Control.ModifierKeys, true );
      this.CurrentRow = row;
    }

    protected override void OnMouseMove( MouseEventArgs e )
    {
      base.OnMouseMove( e );

      Row resizedRow = m_rowSelectorPane.RowToResize;

      if( resizedRow != null )
      {
        // The height follows the pointer from the row's top, and is never less than 4 pixels. For
        // example, with the top at 100, a pointer at 130 gives 30 and a pointer at 90 gives 4.
        resizedRow.Height = Math.Max( 4, e.Y - resizedRow.Bounds.Top );
        return;
      }

      RowSelector selector = this.GetVisualGridElementAtPoint( e.X, e.Y ) as RowSelector;
      Row hotRow = ( selector == null ) ? null : selector.Row;

      this.Cursor = this.IsOnResizeEdge( selector, e.Y ) ? Cursors.HSplit : Cursors.Default;

      // Repaints only when the hot row changes and the pane tracks hot rows.
      if( hotRow != m_hotRow )
      {
        m_hotRow = hotRow;

        if( m_rowSelectorPane.HotTracking )
          this.Invalidate();
      }
    }

    protected override void OnMouseUp( MouseEventArgs e )
    {
      base.OnMouseUp( e );

      if( m_rowSelectorPane.RowToResize != null )
      {
        m_rowSelectorPane.RowToResize = null;
        this.Capture = false;
      }
    }

    protected override void OnMouseLeave( EventArgs e )
    {
      base.OnMouseLeave( e );

      if( m_hotRow != null )
      {
        m_hotRow = null;
        this.Invalidate();
      }
    }

    protected override void OnMouseWheel( MouseEventArgs e )
    {
      base.OnMouseWheel( e );

      // Each 120 units of delta scroll by the system's wheel lines. For example, a delta of 240
      // with 3 lines moves up 6 rows. Partial notches round to 0. Scrolling down past the end is
      // clamped by the next layout.
      m_firstRowIndex = Math.Max( 0, m_firstRowIndex - e.Delta / 120 * SystemInformation.MouseWheelScrollLines );
      this.Invalidate();
    }

    private bool IsOnResizeEdge( RowSelector selector, int y )
    {
      // The selector is found by Contains, which excludes Bottom, so this is the bottom 3 pixels
      // of the selector.
      return ( selector != null ) && m_rowSelectorPane.AllowRowResize && ( y >= selector.Bounds.Bottom - 3 );
    }

    protected override bool IsInputKey( Keys keyData )
    {
      // Without this, the arrow, page, Home and End keys would go to dialog navigation instead of
      // OnKeyDown.
      switch( keyData & Keys.KeyCode )
      {
        case Keys.Up:
        case Keys.Down:
        case Keys.Left:
        case Keys.Right:
        case Keys.PageUp:
        case Keys.PageDown:
        case Keys.Home:
        case Keys.End:
          return true;
      }

      return base.IsInputKey( keyData );
    }

    /// <summary>
    /// The arrow, page, Home and End keys move the current row, and the selection with it; with
    /// cell navigation, left and right move the current cell.
    /// </summary>
    protected override void OnKeyDown( KeyEventArgs e )
    {
      // The base call raises KeyDown first, so a handler that sets Handled stops the navigation.
      base.OnKeyDown( e );

      int count = m_dataRows.Count;

      if( e.Handled || ( count == 0 ) )
        return;

      DataRow currentRow = m_currentRow as DataRow;
      int index = ( currentRow == null ) ? -1 : currentRow.Index;
      // A page moves one row less than the rows shown, so the last row of one page is the first of
      // the next. For example, 10 rows shown move 9. At least 1 row moves.
      int page = Math.Max( 1, m_displayedRows.Count - 1 );

      switch( e.KeyCode )
      {
        case Keys.Up:
          index--;
          break;
        case Keys.Down:
          index++;
          break;
        case Keys.PageUp:
          index -= page;
          break;
        case Keys.PageDown:
          index += page;
          break;
        case Keys.Home:
          index = 0;
          break;
        case Keys.End:
          index = count - 1;
          break;
        case Keys.Left:
        case Keys.Right:
          if( this.AllowCellNavigation )
            this.MoveCurrentColumn( ( e.KeyCode == Keys.Left ) ? -1 : 1 );
          // Left and Right neither select nor set Handled.
          return;
        default:
          return;
      }

      // With no current row the index starts at -1, so Down goes to row 0. Every move is clamped
      // to the rows that exist.
      DataRow row = m_dataRows[ Math.Max( 0, Math.Min( index, count - 1 ) ) ];

      this.SelectRow( row, e.Modifiers, false );
      this.CurrentRow = row;
      e.Handled = true;
    }

    private void MoveCurrentColumn( int step )
    {
      ArrayList columns = m_columns.GetPaintableColumns( true );
      columns.AddRange( m_columns.GetPaintableColumns( false ) );

      if( columns.Count == 0 )
        return;

      // With no current column IndexOf gives -1, so either key lands on the first column after
      // clamping. The order is fixed columns, then scrolling ones, matching left to right on
      // screen.
      int index = columns.IndexOf( m_currentColumn ) + step;

      m_currentColumn = ( Column )columns[ Math.Max( 0, Math.Min( index, columns.Count - 1 ) ) ];
      this.Invalidate();
    }

    /// <summary>
    /// Applies the selection mode to a row picked with the mouse or the keyboard. A click toggles
    /// the row in MultiSimple and, with Control, in MultiExtended; Shift selects from the last row
    /// picked without Shift.
    /// </summary>
    private void SelectRow( Row row, Keys modifiers, bool click )
    {
      SelectionMode mode = this.SelectionMode;
      bool extended = ( mode == SelectionMode.MultiExtended );

      // In MultiSimple the keys move the current row without touching the selection; only clicks
      // toggle.
      if( ( mode == SelectionMode.None ) || ( ( mode == SelectionMode.MultiSimple ) && !click ) )
        return;

      if( ( mode == SelectionMode.MultiSimple ) || ( extended && click && ( ( modifiers & Keys.Control ) != 0 ) ) )
      {
        if( m_selectedRows.Contains( row ) )
          m_selectedRows.Remove( row );
        else
          m_selectedRows.Add( row );

        m_anchorRow = row;
        return;
      }

      DataRow anchor = m_anchorRow as DataRow;
      DataRow dataRow = row as DataRow;

      // The anchor is used only while it is still in the list at its own index. A removed row
      // keeps its old Index, and that index may now hold another row or be past the end.
      if( extended && ( ( modifiers & Keys.Shift ) != 0 ) && ( anchor != null ) && ( dataRow != null )
        && ( anchor.Index < m_dataRows.Count ) && ( m_dataRows[ anchor.Index ] == anchor ) )
      {
        m_selectedRows.ResetTo( null );

        // The anchor does not move on a Shift pick, so successive Shift picks span from the same
        // row. For example, with the anchor at 3, Shift on 7 selects 3 to 7, and then Shift on 1
        // selects 1 to 3.
        for( int i = Math.Min( anchor.Index, dataRow.Index ); i <= Math.Max( anchor.Index, dataRow.Index ); i++ )
          m_selectedRows.Add( m_dataRows[ i ] );

        return;
      }

      m_selectedRows.ResetTo( row );
      m_anchorRow = row;
    }

    #endregion Mouse and keyboard

    #region Events

    public event EventHandler CurrentRowChanged
    {
      add
      {
        this.Events.AddHandler( CurrentRowChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( CurrentRowChangedEventKey, value );
      }
    }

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
    /// Raised once the grid is bound to a new list (or to none), with its columns and rows made.
    /// </summary>
    public event EventHandler DataBindingChanged
    {
      add
      {
        this.Events.AddHandler( DataBindingChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( DataBindingChangedEventKey, value );
      }
    }

    /// <summary>
    /// Raised when the data rows follow a change of the list's items.
    /// </summary>
    public event EventHandler DataRowsChanged
    {
      add
      {
        this.Events.AddHandler( DataRowsChangedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( DataRowsChangedEventKey, value );
      }
    }

    public event EventHandler<ColumnAddedEventArgs> ColumnAdded
    {
      add
      {
        this.Events.AddHandler( ColumnAddedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ColumnAddedEventKey, value );
      }
    }

    public event EventHandler<ColumnRemovedEventArgs> ColumnRemoved
    {
      add
      {
        this.Events.AddHandler( ColumnRemovedEventKey, value );
      }
      remove
      {
        this.Events.RemoveHandler( ColumnRemovedEventKey, value );
      }
    }

    private void RaiseEvent( object key, EventArgs e )
    {
      // Only EventHandler delegates are raised here. ColumnAdded and ColumnRemoved store generic
      // handlers, which this cast would turn into null, so they have their own methods.
      EventHandler handler = this.Events[ key ] as EventHandler;

      if( handler != null )
        handler( this, e );
    }

    protected internal virtual void OnCurrentRowChanged( EventArgs e )
    {
      this.RaiseEvent( CurrentRowChangedEventKey, e );
    }

    protected internal virtual void OnDataSourceChanged( EventArgs e )
    {
      this.RaiseEvent( DataSourceChangedEventKey, e );
    }

    protected internal virtual void OnDataMemberChanged( EventArgs e )
    {
      this.RaiseEvent( DataMemberChangedEventKey, e );
    }

    protected internal virtual void OnDataBindingChanged( EventArgs e )
    {
      this.RaiseEvent( DataBindingChangedEventKey, e );
    }

    protected internal virtual void OnDataRowsChanged( EventArgs e )
    {
      this.RaiseEvent( DataRowsChangedEventKey, e );
    }

    protected internal virtual void OnColumnAdded( ColumnAddedEventArgs e )
    {
      EventHandler<ColumnAddedEventArgs> handler = this.Events[ ColumnAddedEventKey ] as EventHandler<ColumnAddedEventArgs>;

      if( handler != null )
        handler( this, e );
    }

    protected internal virtual void OnColumnRemoved( ColumnRemovedEventArgs e )
    {
      EventHandler<ColumnRemovedEventArgs> handler = this.Events[ ColumnRemovedEventKey ] as EventHandler<ColumnRemovedEventArgs>;

      if( handler != null )
        handler( this, e );
    }

    #endregion Events
  }
}
