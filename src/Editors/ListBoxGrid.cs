/*
 * Provides the drop-down list grid for a WinComboBox. It finds that combo box through its parent
 * DropDownContainer's BoundControl. Moving the mouse selects the top-level data row under the
 * pointer. Clicking such a row makes it current, passes its index to the combo box and closes the
 * drop-down. Data binding, data source and data member changes are forwarded to the combo box.
 * Size, data-row, column-visibility and end-of-initialization changes re-run column width
 * adjustment according to the combo box's ColumnWidthAdjustment.
 */
using System;
using System.Windows.Forms;
using Xceed.Grid;
using System.Drawing;
using Xceed.Editors;
using Xceed.Utils.Exceptions;
using Xceed.Utils.Data;

using Xceed.UI;

using Xceed.Grid.Collections;

namespace Xceed.Editors
{
  /// <summary>
  /// Hidden from the toolbox. ISupportIntegralResizing is met by GetPreferredWidth,
  /// GetPreferredHeight, IntegralWidth and IntegralHeight, and ICloneable by Clone through the copy
  /// constructor.
  /// </summary>
  [System.ComponentModel.ToolboxItem( false )]
  internal class ListBoxGrid : GridControl, ISupportIntegralResizing, ICloneable
  {
    #region Private data members

    /// <summary>
    /// Is true only while base.EndInit runs, so that UpdateColumnsWidth skips any calls made during
    /// it; EndInit then runs one full update itself.
    /// </summary>
    private bool m_preventUpdateColumnsWidth;
    /// <summary>
    /// Last pointer position handled by OnMouseMove; starting at -1 makes sure the first move is
    /// processed, and later moves to the same point are skipped.
    /// </summary>
    private int m_previousX = -1;
    private int m_previousY = -1;

    #endregion

    #region Contructors

    /// <summary>
    /// The custom row selector pane and fixed column splitter both default to invisible, so the
    /// list shows only data cells.
    /// </summary>
    public ListBoxGrid()
      : base( typeof( ListBoxGrid ), new ListBoxGridRowSelectorPane(), new ListBoxGridFixedColumnSplitter() )
    {
      // Gives the grid its own BindingContext instead of inheriting the one of the control that
      // hosts it.
      this.BindingContext = new BindingContext();

      this.CanSelect = false;
    }

    /// <summary>
    /// Used by Clone; columns, selection and current row are carried over from the template.
    /// </summary>
    protected ListBoxGrid( ListBoxGrid template )
      : base( template )
    {
      this.BindingContext = new BindingContext();

      // Every column present after base construction is subscribed to VisibleChanged so that
      // visibility changes re-run column width adjustment, as OnColumnAdded does for columns added
      // later.
      ColumnList columns = this.Columns;
      int columnsCount = columns.Count;
      for( int i = 0; i < columnsCount; i++ )
      {
        SubscribeToGridColumnEvents( columns[i] );
      }

      // Selection is copied by position, not by identity: each selected top-level data row of the
      // template selects the data row with the same Index in this grid; rows inside detail grids
      // are dropped.
      SelectedRowList selectedRows = template.SelectedRows;
      int selectedRowsCount = selectedRows.Count;
      for( int i = 0; i < selectedRowsCount; i++ )
      {
        DataRow row = selectedRows[i] as DataRow;

        // Keep only root (parent) rows (see OnMouseDown)
        if( row != null && row.ParentGrid.ParentDataRow == null )
        {
          this.SelectedRows.Add( this.DataRows[row.Index] );
        }
      }

      // The current row is carried over the same way, and only when it is a top-level data row.
      DataRow template_CurrentRow = template.CurrentRow as DataRow;
      if( ( template_CurrentRow != null ) && ( template_CurrentRow.ParentGrid.ParentDataRow == null ) )
      {
        this.CurrentRow = this.DataRows[template_CurrentRow.Index];
      }
    }

    #endregion

    #region Public properties

    /// <summary>
    /// This and the following new properties only forward to the base members; they hide them from
    /// the property browser and from designer serialization.
    /// </summary>
    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    public new bool ShowFocusRectangle
    {
      get
      {
        return base.ShowFocusRectangle;
      }
      set
      {
        base.ShowFocusRectangle = value;
      }
    }

    /// <summary>
    /// No focus rectangle is drawn by default, so the list shows only its selection highlight.
    /// </summary>
    protected internal override bool DefaultShowFocusRectangle
    {
      get
      {
        return false;
      }
    }

    [System.ComponentModel.Description( "Indicates if the button can be selected." )]
    [System.ComponentModel.Category( "Behavior" )]
    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    public new bool CanSelect
    {
      get
      {
        return base.CanSelect;
      }
      set
      {
        base.CanSelect = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    protected override bool DefaultCanSelect
    {
      get
      {
        return false;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Description( "The blink style of the error icon (on the row selector) and the background of cells and rows when an error occurs in the grid." )]
    [System.ComponentModel.Category( "Appearance" )]
    [System.ComponentModel.Browsable( false )]
    public new ErrorBlinkStyle ErrorBlinkStyle
    {
      get
      {
        return base.ErrorBlinkStyle;
      }
      set
      {
        base.ErrorBlinkStyle = value;
      }
    }

    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.Description( "The blink rate of the error icon (on the row selector and the background of cells and rows when an error occurs in the grid." )]
    [System.ComponentModel.Category( "Appearance" )]
    [ApplyToDesigner( true )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    public new int ErrorBlinkRate
    {
      get
      {
        return base.ErrorBlinkRate;
      }
      set
      {
        base.ErrorBlinkRate = value;
      }
    }

    [System.ComponentModel.Category( "Behavior" )]
    [System.ComponentModel.Description( "The behavior the grid will exhibit if an error occurs." )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [ApplyToDesigner( true )]
    [System.ComponentModel.Browsable( false )]
    public new ErrorBehaviors ErrorBehaviors
    {
      get
      {
        return base.ErrorBehaviors;
      }
      set
      {
        base.ErrorBehaviors = value;
      }
    }

    [System.ComponentModel.Description( "The error icon displayed on the row selector when an error occurs in the grid." )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Category( "Appearance" )]
    [ApplyToDesigner( true )]
    [System.ComponentModel.Browsable( false )]
    public new Icon ErrorIcon
    {
      get
      {
        return base.ErrorIcon;
      }
      set
      {
        base.ErrorIcon = value;
      }
    }

    [System.ComponentModel.Category( "Appearance" )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Description( "The background color that is used when an error occurs in the grid." )]
    [System.ComponentModel.Browsable( false )]
    public new Color ErrorBackColor
    {
      get
      {
        return base.ErrorBackColor;
      }
      set
      {
        base.ErrorBackColor = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Description( "The foreground color that is used when an error occurs in the grid." )]
    [System.ComponentModel.Category( "Appearance" )]
    [System.ComponentModel.Browsable( false )]
    public new Color ErrorForeColor
    {
      get
      {
        return base.ErrorForeColor;
      }
      set
      {
        base.ErrorForeColor = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.Description( "Indicates if the grid can be edited." )]
    [System.ComponentModel.Category( "Behavior" )]
    [ApplyToDesigner( false )]
    public new bool ReadOnly
    {
      get
      {
        return base.ReadOnly;
      }
      set
      {
        base.ReadOnly = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.Description( "Indicates whether the selected item in the grid remains highlighted when the grid loses focus." )]
    [System.ComponentModel.Category( "Behavior" )]
    public new bool HideSelection
    {
      get
      {
        return base.HideSelection;
      }
      set
      {
        base.HideSelection = value;
      }
    }

    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    public new RowSelectorPane RowSelectorPane
    {
      get
      {
        return base.RowSelectorPane;
      }
    }

    [System.ComponentModel.Category( "Behavior" )]
    [ApplyToDesigner( true )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( true )]
    [System.ComponentModel.Description( "Indicates if the cell editor should be activated when the cell receives focus." )]
    public new bool SingleClickEdit
    {
      get
      {
        return base.SingleClickEdit;
      }
      set
      {
        base.SingleClickEdit = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Description( "The selection mode of the grid." )]
    [System.ComponentModel.Category( "Behavior" )]
    [System.ComponentModel.Browsable( false )]
    public new SelectionMode SelectionMode
    {
      get
      {
        return base.SelectionMode;
      }
      set
      {
        base.SelectionMode = value;
      }
    }

    [System.ComponentModel.Description( "The location of the resizing grip when the grid is dock-filled on a form." )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Category( "Appearance" )]
    [ApplyToDesigner( true )]
    [System.ComponentModel.Browsable( false )]
    public new GripLocation GripLocation
    {
      get
      {
        return base.GripLocation;
      }
      set
      {
        base.GripLocation = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    public new DockStyle Dock
    {
      get
      {
        return base.Dock;
      }
      set
      {
        base.Dock = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    public bool IntegralHeight
    {
      get
      {
        // A stored value under IntegralHeightKey is always false, so the property reads true when
        // nothing is stored and false when a value is stored.
        return !( this.IsPropertyDefined( IntegralHeightKey ) );
      }
      set
      {
        if( value.Equals( this.GetPropertyValue( IntegralHeightKey ) ) )
          return;

        // False is kept as an explicit entry; true is represented by removing the entry, so the
        // default state and true are the same state.
        if( !value )
        {
          // Store the property value explicitly...
          this.Properties[ IntegralHeightKey ] = value;
        }
        else
        {
          // Clear any explicit property value...
          if( this.IsPropertyDefined( IntegralHeightKey ) )
          {
            this.RemovePropertyValue( IntegralHeightKey );
          }
        }
      }
    }

    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    public bool IntegralWidth
    {
      // Integral width is never applied; reading gives false and writing throws
      // NotSupportedException.
      get
      {
        return false;
      }
      set
      {
        throw new NotSupportedException( "Setting the IntegralWidth is not supported by the WinComboBox control." );
      }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Width is returned unchanged; only the height is rounded.
    /// </summary>
    public int GetPreferredWidth( int width )
    {
      return width;
    }

    /// <summary>
    /// Without a parent combo box the height is returned unchanged. Otherwise it is rounded down to
    /// whole data rows, capped at MaxDropDownItems when that is positive, then grown by the border.
    /// Example: height 100, row height 18, MaxDropDownItems 4 gives min(5, 4) * 18 = 72, plus 4 for
    /// Fixed3D = 76; with MaxDropDownItems 0 and FixedSingle it gives 5 * 18 + 2 = 92.
    /// </summary>
    public int GetPreferredHeight( int height )
    {
      WinComboBox winCombo = this.ParentWinComboBox;

      if( winCombo == null )
        return height;

      int dataRowHeight = this.DataRowTemplate.Height;
      if( winCombo.MaxDropDownItems <= 0 )
        height = ( ( height / dataRowHeight ) * dataRowHeight );
      else
        height = ( Math.Min( height / dataRowHeight, winCombo.MaxDropDownItems ) * dataRowHeight );

      // The border adds 4 pixels for Fixed3D and 2 for FixedSingle; the default None adds nothing.
      switch( this.BorderStyle )
      {
        case BorderStyle.Fixed3D:
          height += 4;
          break;
        case BorderStyle.FixedSingle:
          height += 2;
          break;
      }

      return height;
    }
    #endregion

    #region Protected properties

    /// <summary>
    /// Cell navigation is off by default, so the keyboard does not move between individual cells.
    /// </summary>
    protected internal override bool DefaultAllowCellNavigation
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Grid lines are transparent by default, so rows look like plain list items.
    /// </summary>
    protected internal override Color DefaultGridLineColor
    {
      get
      {
        return Color.Transparent;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    public new object DataSource
    {
      get
      {
        return base.DataSource;
      }
      set
      {
        base.DataSource = value;
      }
    }

    protected internal override BorderStyle DefaultBorderStyle
    {
      get
      {
        return BorderStyle.None;
      }
    }

    /// <summary>
    /// The selection keeps the system highlight color when the grid lacks focus, so the row under
    /// the pointer stays visibly selected in the drop-down.
    /// </summary>
    protected internal override Color DefaultInactiveSelectionBackColor
    {
      get
      {
        return SystemColors.Highlight;
      }
    }

    protected internal override Color DefaultInactiveSelectionForeColor
    {
      get
      {
        Theme theme = this.Theme;

          // With Vista theme rendering and OverrideUIStyle off, inactive selected text is black;
          // in every other case it uses the system highlight text color.
          if( ( theme != null ) && ( Theme.GetIsThemeVisualRenderOnVista() == true ) && ( this.OverrideUIStyle == false ) )
          {
            return Color.Black;
          }
          else
          {
            return SystemColors.HighlightText;
          }
      }
    }

    /// <summary>
    /// Only a vertical scroll bar is shown by default.
    /// </summary>
    protected internal override GridScrollBars DefaultScrollBars
    {
      get
      {
        return GridScrollBars.Vertical;
      }
    }

    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    public new string Name
    {
      get
      {
        return base.Name;
      }
      set
      {
        base.Name = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    public new Point Location
    {
      get
      {
        return base.Location;
      }
      set
      {
        base.Location = value;
      }
    }

    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    [System.ComponentModel.Browsable( false )]
    public new string DataMember
    {
      get
      {
        return base.DataMember;
      }
      set
      {
        base.DataMember = value;
      }
    }

    [System.ComponentModel.Browsable( false )]
    [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
    public new string ValueMember
    {
      get
      {
        return base.ValueMember;
      }
      set
      {
        base.ValueMember = value;
      }
    }

    #endregion

    #region ICloneable Members

    /// <summary>
    /// Returns a new ListBoxGrid made by the copy constructor, so selection and current row are
    /// carried over as that constructor maps them.
    /// </summary>
    public override object Clone()
    {
      return new ListBoxGrid( this );
    }

    #endregion

    #region Protected methods

    protected override void OnVisibleChanged( EventArgs e )
    {
      // Each time the grid becomes visible, it takes the combo box's DropDownGripLocation before
      // the base handlers run.
      WinComboBox winCombo = this.ParentWinComboBox;

      if( this.Visible && ( winCombo != null ) )
      {
        this.GripLocation = winCombo.DropDownGripLocation;
      }

      base.OnVisibleChanged( e );
    }

    protected override void OnMouseMove( MouseEventArgs e )
    {
      // The base handler runs first; the selection is then reset only when the pointer has
      // actually moved.
      base.OnMouseMove( e );

      if(( e.X != m_previousX ) || (e.Y != m_previousY))
      {
        // Reset selected rows to rewpresent usual ListBox behavior.
        VisualGridElement element = this.GetVisualGridElementAtPoint( e.X, e.Y );

        Row row;
        // With no element under the pointer, the row is found by comparing Y with the bounds of
        // the displayed rows.
        if (element == null)
        {
          row = this.GetRowFromY( e.Y );
        }
        else
        {
          row = element as Row;
          Cell cell = element as Cell;
          if (cell != null)
          {
            row = cell.ParentRow;
          }
          else
          {
            RowSelector selector = element as RowSelector;
            if( selector != null )
            {
              row = selector.Row;
            }
          }
        }

        // The selection is replaced only when the pointer is over a top-level data row itself and
        // that row is not already selected. Rows in detail grids, other kinds of rows and empty
        // space leave the selection as it is.
        DataRow dataRow = this.GetRootDataRow( row );
        if( ( dataRow != null ) && ( dataRow == row ) && ( this.SelectedRows.Contains( dataRow ) == false ) )
        {
          // ResetTo leaves this row as the only selected row, so the highlight follows the
          // pointer.
          this.SelectedRows.ResetTo( dataRow );
        }

        m_previousX = e.X;
        m_previousY = e.Y;
      }
    }

    protected override void OnMouseDown( MouseEventArgs e )
    {
      // The current row is captured before the base handler, so that afterwards the code can tell
      // whether the click changed it.
      Row currentRow = this.CurrentRow;

      base.OnMouseDown( e );

      VisualGridElement element = this.GetVisualGridElementAtPoint( e.X, e.Y );

      Row row;
      // The row is resolved with the same hit-test mapping as in OnMouseMove.
      if (element == null)
      {
        row = this.GetRowFromY( e.Y );
      }
      else
      {
        row = element as Row;
        Cell cell = element as Cell;
        if (cell != null)
        {
          row = cell.ParentRow;
        }
        else
        {
          RowSelector selector = element as RowSelector;
          if( selector != null )
          {
            row = selector.Row;
          }
        }
      }

      // A click that resolves to no top-level data row does nothing more; the drop-down stays
      // open.
      DataRow dataRow = this.GetRootDataRow( row );
      if( dataRow == null )
        return;

      if( dataRow == row )
      {
        // A row found only by its Y position is made current here explicitly.
        if( element == null )
        {
          this.CurrentRow = dataRow;
        }

        WinComboBox winCombo = this.ParentWinComboBox;
        if( winCombo != null )
        {
          // A changed current row was already passed to the combo box by OnCurrentRowChanged while
          // the list was dropped down. An unchanged one is passed here, so clicking the
          // already-current row still sets the selected index.
          if( currentRow == this.CurrentRow )
          {
            this.SynchComboBoxSelectedIndex();
          }

          // The drop-down is closed only after the sync, because OnCurrentRowChanged passes the
          // row on only while DroppedDown is true.
          winCombo.DroppedDown = false;
        }
      }
    }

    protected override void OnSizeChanged( EventArgs e )
    {
      // A size change affects only ExtendLastColumn mode, because the last column fills the
      // remaining width.
      this.UpdateColumnsWidth( false, true );

      base.OnSizeChanged( e );
    }

    protected internal override void OnCurrentRowChanged( EventArgs e )
    {
      WinComboBox winCombo = this.ParentWinComboBox;
      // The current row is passed to the combo box only while the list is dropped down, so changes
      // made while it is closed are not sent back to the selected index.
      if( winCombo != null && winCombo.DroppedDown == true )
      {
        this.SynchComboBoxSelectedIndex();
      }


      base.OnCurrentRowChanged( e );
    }

    protected internal override void OnDataBindingChanged( EventArgs e )
    {
      // After the base handler, the combo box rebuilds its columns for the new binding and raises
      // its own event. No row is then left current.
      base.OnDataBindingChanged( e );

      WinComboBox winCombo = this.ParentWinComboBox;
      if( winCombo != null )
      {
        winCombo.UpdateColumnsWithNewDataBinding();
        winCombo.OnDataBindingChanged( e );

        this.CurrentRow = null;
      }
    }

    protected internal override void OnDataSourceChanged( EventArgs e )
    {
      // Forwards the change to the parent combo box, when there is one, after the base handler.
      base.OnDataSourceChanged( e );

      WinComboBox winCombo = this.ParentWinComboBox;
      if( winCombo != null )
        winCombo.OnDataSourceChanged( e );
    }

    protected internal override void OnDataMemberChanged( EventArgs e )
    {
      // Forwards the change to the parent combo box, when there is one, after the base handler.
      base.OnDataMemberChanged( e );

      WinComboBox winCombo = this.ParentWinComboBox;
      if( winCombo != null )
      {
        winCombo.OnDataMemberChanged( e );
      }
    }

    protected internal override void OnDataRowsChanged( EventArgs e )
    {
      // A change in data rows affects only FitToItems mode, because fitted widths depend on the
      // cell contents.
      this.UpdateColumnsWidth( true, false );

      base.OnDataRowsChanged( e );
    }

    #region Sctolling column management

    protected internal override void OnColumnAdded( ColumnAddedEventArgs e )
    {
      // New columns are subscribed to VisibleChanged before the base handler runs.
      this.SubscribeToGridColumnEvents( e.Column );
      base.OnColumnAdded( e );
    }

    protected internal override void OnColumnRemoved( ColumnRemovedEventArgs e )
    {
      // Removes the handler added by SubscribeToGridColumnEvents, so removed columns no longer
      // trigger width updates.
      e.Column.VisibleChanged -= new EventHandler( this.Column_VisibleChanged );

      base.OnColumnRemoved( e );
    }

    #endregion Sctolling column management

    #endregion

    #region Private properties

    /// <summary>
    /// Null when the grid is not hosted in a DropDownContainer, or when the container's
    /// BoundControl is not a WinComboBox. Almost every caller checks for null.
    /// </summary>
    private WinComboBox ParentWinComboBox
    {
      get
      {
        DropDownContainer container = this.Parent as DropDownContainer;
        if( container == null )
          return null;

        return container.BoundControl as WinComboBox;
      }
    }

    #endregion

    #region Private events

    private static readonly object SingleClickEditChangedEventKey = new object();
    private static readonly object IntegralHeightChangedEventKey = new object();

    #endregion

    #region Private keys

    /// <summary>
    /// Property-store key for IntegralHeight; when an entry exists, the value is false.
    /// </summary>
    private static readonly object IntegralHeightKey = new object();

    #endregion

    #region Private methods

    /// <summary>
    /// Returns the first displayed row whose vertical range [Y, Bottom) holds y, or null. Example:
    /// a row spanning 0 to 18 holds y = 17, but y = 18 belongs to the next row.
    /// </summary>
    private Row GetRowFromY( int y )
    {
      Rectangle bounds;

      ReadOnlyVisualGridElementList rows = this.GetDisplayedRows();
      foreach( Row row in rows )
      {
        bounds = row.Bounds;

        if( ( y >= bounds.Y ) && ( y < bounds.Bottom ) )
        {
          return row;
        }
      }

      return null;
    }

    /// <summary>
    /// Does nothing during batch initialization, during EndInit, without a parent combo box, or in
    /// design mode. The two flags say which adjustment mode this caller triggers; FitMaximumWidth
    /// never changes widths here.
    /// </summary>
    private void UpdateColumnsWidth( bool updateWhenFitToItems, bool updateWhenExtendLastColumn )
    {
      if( ( this.InBatchInitialization == true ) || ( m_preventUpdateColumnsWidth == true ) )
        return;

      WinComboBox winCombo = this.ParentWinComboBox;

      if( ( winCombo == null ) || ( winCombo.GetDesignMode() == true ) )
        return;

      switch( winCombo.ColumnWidthAdjustment )
      {
        case ColumnWidthAdjustment.FitMaximumWidth:
          {
            break;
          }
        case ColumnWidthAdjustment.ExtendLastColumn:
          {
            if( updateWhenExtendLastColumn == true )
            {
              this.ExtendLastColumn( null );
            }
            break;
          }
        case ColumnWidthAdjustment.FitToItems:
          {
            if( updateWhenFitToItems == true )
            {
              this.FitColumnsToFittedWidth();
            }
            break;
          }
      }
    }

    /// <summary>
    /// Sets each column in the Columns list to its own fitted width, one column at a time.
    /// </summary>
    private void FitColumnsToFittedWidth()
    {
      ColumnList columns = this.Columns;
      int columnsCount = columns.Count;
      for( int i = 0; i < columnsCount; i++ )
      {
        columns[i].Width = columns[i].GetFittedWidth();
      }
    }

    public override void EndInit()
    {
      // The flag suppresses width updates triggered inside base.EndInit. Afterwards one update
      // runs in both modes, unless batch initialization is still in progress.
      m_preventUpdateColumnsWidth = true;
      base.EndInit();
      m_preventUpdateColumnsWidth = false;

      if( this.InBatchInitialization == false )
      {
        this.UpdateColumnsWidth( true, true );
      }
    }

    /// <summary>
    /// Gives the last scrolling column, in paint order, whatever width is left after the paintable
    /// fixed columns, the row selector pane and side margin when paintable, and the other scrolling
    /// columns. Example: display width 200, side margin 10, other columns 60 and 50 give 200 - 10 -
    /// 60 - 50 = 80.
    /// </summary>
    private void ExtendLastColumn( Column resizedColumn )
    {
      ColumnList columns = this.Columns;

      int scrollColumnCount = columns.PaintableScrollingColumnCount;
      // Without paintable scrolling columns there is no last column to extend.
      if( scrollColumnCount <= 0 )
        return;

      Column lastColumn = columns.GetScrollingColumnFromPaintIndex( scrollColumnCount - 1 );

      // Calculate new last column width
      int fixedColumnCount = columns.PaintableFixedColumnCount;
      int fixedColumnsWidth = 0;
      int i;
      for( i = 0; i < fixedColumnCount; i++ )
      {
        fixedColumnsWidth += columns.GetFixedColumnFromPaintIndex( i ).Width;
      }

      int paintableWidth = this.DisplayRectangle.Width - fixedColumnsWidth - ( ( this.RowSelectorPane.GetPaintable() == true ) ? this.RowSelectorPane.Width : 0 ) - ( ( this.SideMargin.GetPaintable() == true ) ? this.SideMargin.Width : 0 );

      for( i = 0; i < scrollColumnCount - 1; i++ ) // Do not count the last column
      {
        paintableWidth -= columns.GetScrollingColumnFromPaintIndex( i ).Width;
      }

      // When the other columns already overflow, resizedColumn (when given) shrinks by the
      // overflow, and the last column gets width 0 instead of a negative value.
      if( paintableWidth < 0 )
      {
        if( resizedColumn != null )
        {
          resizedColumn.Width = resizedColumn.Width + paintableWidth;
        }

        paintableWidth = 0;
      }

      // Set Column width
      lastColumn.Width = paintableWidth;
    }

    /// <summary>
    /// Walks ParentGrid.ParentDataRow upward and returns the top-level data row. Returns null for a
    /// null row, or for a non-data row in the top-level grid. A row in a detail grid yields the
    /// top-level data row that contains it.
    /// </summary>
    private DataRow GetRootDataRow( Row row )
    {
      DataRow dataRow = row as DataRow;

      while( row != null )
      {
        row = row.ParentGrid.ParentDataRow;
        if( row != null )
        {
          dataRow = row as DataRow;
        }
      }

      return dataRow;
    }
    #endregion

    #region Event handling methods

    /// <summary>
    /// A column's visibility change re-runs the ExtendLastColumn adjustment.
    /// </summary>
    private void Column_VisibleChanged( object sender, EventArgs e )
    {
      this.UpdateColumnsWidth( false, true );
    }

    #endregion

    #region Private methods

    private void SubscribeToGridColumnEvents( Column column )
    {
      column.VisibleChanged += new EventHandler( Column_VisibleChanged );
    }

    /// <summary>
    /// Requires a parent combo box. Passes -1 when there is no current data row, otherwise the
    /// current row's Index.
    /// </summary>
    internal void SynchComboBoxSelectedIndex()
    {
      WinComboBox winCombo = ParentWinComboBox;
      DataRow currentRow = this.CurrentRow as DataRow;
      if( currentRow == null )
      {
        winCombo.SetSelectedIndexCore( -1 );
      }
      else
      {
        winCombo.SetSelectedIndexCore( currentRow.Index );
      }
    }
    #endregion
  }

  /// <summary>
  /// Fixed column splitter used by ListBoxGrid; hidden by default. CreateInstance copies it through
  /// the template constructor.
  /// </summary>
  internal class ListBoxGridFixedColumnSplitter : FixedColumnSplitter
  {
    public ListBoxGridFixedColumnSplitter()
    {
    }

    protected ListBoxGridFixedColumnSplitter( ListBoxGridFixedColumnSplitter template )
      : base( template )
    {
    }

    protected internal override FixedColumnSplitter CreateInstance()
    {
      return new ListBoxGridFixedColumnSplitter( this );
    }

    protected override bool DefaultVisible
    {
      get
      {
        return false;
      }
    }
  }

  /// <summary>
  /// Row selector pane used by ListBoxGrid; hidden by default. CreateInstance copies it for the
  /// given parent group.
  /// </summary>
  internal class ListBoxGridRowSelectorPane : RowSelectorPane
  {
    public ListBoxGridRowSelectorPane()
    {
    }

    protected ListBoxGridRowSelectorPane( ListBoxGridRowSelectorPane template, GroupBase parentGroup )
      : base( template, parentGroup )
    {
    }

    protected internal override GroupMargin CreateInstance( GroupBase parentGroup )
    {
      return new ListBoxGridRowSelectorPane( this, parentGroup );
    }

    protected override bool DefaultVisible
    {
      get
      {
        return false;
      }
    }
  }
}
