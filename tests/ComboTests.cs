using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Xceed.Editors;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using Xunit;

namespace Xceed.Tests
{
  public class ComboTests
  {
    /// <summary>
    /// Three rows with Id 1 to 3, so index 1 is Id 2 "Two" in every test below.
    /// </summary>
    private static DataTable CreateTable()
    {
      DataTable table = new DataTable( "Items" );
      table.Columns.Add( "Id", typeof( int ) );
      table.Columns.Add( "Name", typeof( string ) );
      table.Rows.Add( 1, "One" );
      table.Rows.Add( 2, "Two" );
      table.Rows.Add( 3, "Three" );
      return table;
    }

    private static WinComboBox CreateComboBox( Form form )
    {
      WinComboBox combo = new WinComboBox();
      form.Controls.Add( combo );
      combo.SetDataBinding( CreateTable(), "" );
      combo.ValueMember = "Id";
      // Fields are filled by column name: the row with Id 2 reads "Two (2)".
      combo.DisplayFormat = "%Name% (%Id%)";
      return combo;
    }

    [Fact]
    public void ClickOnSecondRowSelectsItAndClosesTheList()
    {
      using( Form form = new Form() )
      {
        WinComboBox combo = CreateComboBox( form );
        form.Show();

        combo.DroppedDown = true;
        Assert.True( combo.DroppedDown );

        GridControl grid = combo.DropDownControl;
        Rectangle bounds = grid.DataRows[ 1 ].Bounds;
        MouseEventArgs e = new MouseEventArgs( MouseButtons.Left, 1, bounds.X + 5, bounds.Y + bounds.Height / 2, 0 );
        // OnMouseDown is protected on Control, so reflection raises it on the drop-down grid
        // without a real mouse; the point lies inside row 1.
        typeof( Control ).GetMethod( "OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( grid, new object[] { e } );

        Assert.Equal( 2, combo.SelectedValue );
        Assert.Equal( "Two (2)", combo.Text );
        Assert.False( combo.DroppedDown );
      }
    }

    [Fact]
    public void QueryItemTextReplacesTheDisplayFormatText()
    {
      using( Form form = new Form() )
      {
        WinComboBox combo = CreateComboBox( form );
        combo.QueryItemText += delegate( object sender, QueryItemTextEventArgs e )
        {
          // Only item 0 gets its text replaced. e.DisplayFormat is the format unexpanded, so the
          // text is "%Name% (%Id%) One". Values[ 1 ] is the Name column.
          if( e.Item.Index == 0 )
            e.Text = e.DisplayFormat + " " + e.Item.Values[ 1 ];
        };

        combo.SelectedValue = 1;
        Assert.Equal( "%Name% (%Id%) One", combo.Text );

        combo.SelectedValue = 3;
        Assert.Equal( "Three (3)", combo.Text );
      }
    }

    [Fact]
    public void ComboBoxViewerLooksValuesUpInItsDataSource()
    {
      DataTable table = CreateTable();
      // "%%" yields one literal percent sign: Id 2 gives "Two (2, 100%)".
      ComboBoxViewer viewer = new ComboBoxViewer( table, "", "Id", "%Name% (%Id%, 100%%)" );
      CellTextFormatInfo format = new CellTextFormatInfo( null, "(none)", CultureInfo.InvariantCulture, null );

      Assert.Equal( "Two (2, 100%)", viewer.GetText( 2, format, null ) );
      // A value with no matching row gives an empty string, while DBNull gives the "(none)" text
      // passed to the format info.
      Assert.Equal( string.Empty, viewer.GetText( 9, format, null ) );
      Assert.Equal( "(none)", viewer.GetText( DBNull.Value, format, null ) );

      // The viewer looks in the table on each call, so a row added afterwards is found.
      table.Rows.Add( 9, "Nine" );
      Assert.Equal( "Nine (9, 100%)", viewer.GetText( 9, format, null ) );
    }

    [Fact]
    public void ComboBoxViewerKeepsItsWinComboBoxInStep()
    {
      WinComboBox combo = new WinComboBox();
      combo.SetDataBinding( CreateTable(), "" );
      ComboBoxViewer viewer = new ComboBoxViewer( combo );
      // ValueMember set on the viewer is passed on to its combo box.
      viewer.ValueMember = "Id";

      Cell cell = new Cell( new Xceed.Grid.DataRow(), new Column( "Id", typeof( int ) ) );
      cell.Value = 3;
      viewer.SetControlValue( cell );

      Assert.Equal( "Id", combo.ValueMember );
      Assert.Equal( 3, combo.SelectedValue );
      // With no DisplayFormat set, the combo shows the row's values joined by ", ".
      Assert.Equal( "3, Three", combo.Text );

      combo.AllowFreeText = true;
      cell.Value = 2;
      viewer.SetControlValue( cell );
      Assert.Equal( 2, combo.SelectedValue );
      Assert.Equal( "2, Two", combo.Text );

      // With AllowFreeText set, a value with no matching row clears the selection and shows the
      // raw value as text.
      cell.Value = 7;
      viewer.SetControlValue( cell );
      Assert.Null( combo.SelectedItem );
      Assert.Equal( "7", combo.Text );

      cell = new Cell( new Xceed.Grid.DataRow(), new Column( "Name", typeof( string ) ) );
      cell.Value = "abc";
      viewer.SetControlValue( cell );
      Assert.Null( combo.SelectedItem );
      Assert.Equal( "abc", combo.Text );
    }
  }
}
