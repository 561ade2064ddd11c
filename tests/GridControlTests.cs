using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Editors;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using Xunit;
using GridDataRow = Xceed.Grid.DataRow;

namespace Xceed.Tests
{
  public class GridControlTests
  {
    /// <summary>
    /// Makes the protected OnMouseDown callable for a left click at a point.
    /// </summary>
    private class ClickableGrid : GridControl
    {
      public void Click( Point point )
      {
        this.OnMouseDown( new MouseEventArgs( MouseButtons.Left, 1, point.X, point.Y, 0 ) );
      }
    }

    private class RecordingViewer : TextViewer
    {
      public List<string> Texts = new List<string>();

      /// <summary>
      /// Records every text the viewer produces, in order.
      /// </summary>
      protected override string GetTextCore( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
      {
        string text = base.GetTextCore( value, formatInfo, gridElement );
        this.Texts.Add( text );
        return text;
      }
    }

    private static DataTable NewTable()
    {
      DataTable table = new DataTable( "People" );
      table.Columns.Add( "Name", typeof( string ) );
      table.Columns.Add( "Age", typeof( int ) );
      table.Columns.Add( "Active", typeof( bool ) );
      table.Rows.Add( "Alice", 31, true );
      table.Rows.Add( "Bob", 42, false );
      table.Rows.Add( "Carol", 27, true );
      return table;
    }

    [Fact]
    public void BoundGridShowsRecordsThroughViewersAndFollowsTheTable()
    {
      DataTable table = NewTable();

      using( Form form = new Form() )
      {
        ClickableGrid grid = new ClickableGrid();
        grid.Size = new Size( 300, 200 );
        grid.DataSource = table;
        form.Controls.Add( grid );

        Assert.Equal( 3, grid.DataRows.Count );
        Assert.Equal( 3, grid.Columns.Count );
        Assert.Equal( typeof( int ), grid.Columns[ "Age" ].DataType );
        // A bool column gets a CheckBoxViewer by default.
        Assert.IsType<CheckBoxViewer>( grid.Columns[ "Active" ].CellViewerManager );
        Assert.Equal( "Bob", grid.DataRows[ 1 ].Cells[ "Name" ].Value );

        RecordingViewer viewer = new RecordingViewer();
        grid.Columns[ "Name" ].CellViewerManager = viewer;
        using( Bitmap bitmap = new Bitmap( 300, 200 ) )
        {
          // Drawing forces a paint. Exactly three texts means each Name cell was formatted once,
          // in row order.
          grid.DrawToBitmap( bitmap, new Rectangle( 0, 0, 300, 200 ) );
        }
        Assert.Equal( new[] { "Alice", "Bob", "Carol" }, viewer.Texts.ToArray() );

        // The grid follows additions, edits and removals in the bound table without rebinding.
        table.Rows.Add( "Dave", 50, false );
        table.Rows[ 0 ][ "Name" ] = "Alicia";
        Assert.Equal( 4, grid.DataRows.Count );
        Assert.Equal( "Alicia", grid.DataRows[ 0 ].Cells[ 0 ].Value );
        Assert.Equal( "Dave", grid.DataRows[ 3 ].Cells[ 0 ].Value );

        table.Rows.RemoveAt( 3 );
        Assert.Equal( 3, grid.DataRows.Count );
      }
    }

    [Fact]
    public void HitTestFindsTheCellAndAClickSelectsItsRow()
    {
      using( Form form = new Form() )
      {
        ClickableGrid grid = new ClickableGrid();
        grid.Size = new Size( 300, 200 );
        form.Controls.Add( grid );
        grid.DataSource = NewTable();

        Assert.Equal( 3, grid.GetDisplayedRows().Count );
        Cell cell = grid.DataRows[ 2 ].Cells[ 1 ];
        Rectangle bounds = cell.Bounds;
        Point center = new Point( bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2 );
        Assert.Same( cell, grid.GetVisualGridElementAtPoint( center.X, center.Y ) );
        // x = 5 falls on the row selector at the left edge.
        Assert.IsType<RowSelector>( grid.GetVisualGridElementAtPoint( 5, center.Y ) );

        int changes = 0;
        grid.CurrentRowChanged += delegate { changes++; };
        grid.Click( center );
        Assert.Same( grid.DataRows[ 2 ], grid.CurrentRow );
        Assert.Equal( 1, grid.SelectedRows.Count );
        Assert.True( grid.SelectedRows.Contains( grid.DataRows[ 2 ] ) );
        // One click raises CurrentRowChanged exactly once.
        Assert.Equal( 1, changes );

        grid.SelectionMode = SelectionMode.MultiSimple;
        // In MultiSimple mode a click on another row adds to the selection instead of replacing
        // it.
        grid.Click( new Point( center.X, grid.DataRows[ 0 ].Bounds.Y + 2 ) );
        Assert.Equal( 2, grid.SelectedRows.Count );
      }
    }

    [Fact]
    public void RowSelectorShowsThePaneImageOfTheCurrentRow()
    {
      using( Form form = new Form() )
      using( ImageList images = new ImageList() )
      using( Bitmap red = new Bitmap( 16, 16 ) )
      {
        using( Graphics graphics = Graphics.FromImage( red ) )
          graphics.Clear( Color.Red );

        images.Images.Add( red );
        GridControl grid = new GridControl();
        grid.Size = new Size( 300, 200 );
        form.Controls.Add( grid );
        grid.DataSource = NewTable();
        grid.RowSelectorPane.ImageList = images;
        // Image 0 is solid red, so the centre of the current row's selector must be red.
        grid.RowSelectorPane.CurrentImageIndex = 0;
        grid.CurrentRow = grid.DataRows[ 1 ];

        using( Bitmap bitmap = new Bitmap( 300, 200 ) )
        {
          grid.DrawToBitmap( bitmap, new Rectangle( 0, 0, 300, 200 ) );
          Rectangle bounds = grid.DataRows[ 1 ].RowSelector.Bounds;
          Assert.Equal( Color.Red.ToArgb(), bitmap.GetPixel( bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2 ).ToArgb() );
        }
      }
    }

    [Fact]
    public void ControlViewerTakesTheSelectionColorOfItsRow()
    {
      using( Form form = new Form() )
      {
        GridControl grid = new GridControl();
        grid.Size = new Size( 300, 200 );
        form.Controls.Add( grid );
        grid.DataSource = NewTable();
        grid.Columns[ "Name" ].CellViewerManager = new TextViewer( new WinTextBox() );
        // The grid has no focus, so its selected rows use the inactive selection colour, and the
        // hosted text box must take it.
        grid.InactiveSelectionBackColor = Color.Red;
        grid.SelectedRows.Add( grid.DataRows[ 1 ] );

        using( Bitmap bitmap = new Bitmap( 300, 200 ) )
        {
          grid.DrawToBitmap( bitmap, new Rectangle( 0, 0, 300, 200 ) );
          Rectangle bounds = grid.DataRows[ 1 ].Cells[ "Name" ].Bounds;
          Assert.Equal( Color.Red.ToArgb(), bitmap.GetPixel( bounds.Right - 6, bounds.Y + bounds.Height / 2 ).ToArgb() );
        }
      }
    }

    [Fact]
    public void CloneAndBatchInitializationBindToTheSameData()
    {
      List<Point> points = new List<Point> { new Point( 1, 2 ), new Point( 3, 4 ) };

      using( Form form = new Form() )
      {
        GridControl grid = new GridControl();
        form.Controls.Add( grid );
        grid.BeginInit();
        grid.DataSource = points;
        // Binding waits until EndInit, so no rows exist before it.
        Assert.Equal( 0, grid.DataRows.Count );
        grid.EndInit();
        Assert.Equal( 2, grid.DataRows.Count );
        grid.Columns[ "X" ].Width = 40;

        // The clone keeps the column width and binds to the same list: row 1's X is 3.
        GridControl copy = ( GridControl )grid.Clone();
        Assert.Equal( 2, copy.DataRows.Count );
        Assert.Equal( 40, copy.Columns[ "X" ].Width );
        Assert.Equal( 3, copy.DataRows[ 1 ].Cells[ "X" ].Value );
      }
    }
  }
}
