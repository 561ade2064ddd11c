using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Xceed.Editors;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using Xunit;

namespace Xceed.Tests
{
  public class GridModelTests
  {
    /// <summary>
    /// The -1 is the value shown as null text, so -1 prints "(none)" just as null and DBNull do.
    /// </summary>
    private static readonly CellTextFormatInfo Format = new CellTextFormatInfo( -1, "(none)", CultureInfo.InvariantCulture, null );

    private static Cell NewCell( Type dataType, object value )
    {
      Cell cell = new Cell( new Xceed.Grid.DataRow(), new Column( "Field", dataType ) );
      cell.Value = value;
      return cell;
    }

    [Fact]
    public void TextViewerFormatsValuesNullsPasswordsAndMasks()
    {
      TextViewer viewer = new TextViewer();
      Assert.Equal( "12.5", viewer.GetText( 12.5, Format, null ) );
      Assert.Equal( "(none)", viewer.GetText( null, Format, null ) );
      Assert.Equal( "(none)", viewer.GetText( DBNull.Value, Format, null ) );
      Assert.Equal( "(none)", viewer.GetText( -1, Format, null ) );

      viewer.PasswordChar = '*';
      Assert.Equal( "******", viewer.GetText( "secret", Format, null ) );

      // The mask fills its digit slots in order: 5551234 gives 555 before the dash and 1234 after
      // it.
      Assert.Equal( "555-1234", new TextViewer( "000-0000" ).GetText( 5551234, Format, null ) );

      TextViewer controlViewer = new TextViewer( new WinTextBox() );
      controlViewer.PasswordChar = '#';
      Cell cell = NewCell( typeof( string ), "abc" );
      // The value and the appearance go to the control in two separate calls, and the checks cover
      // what each call carries over.
      controlViewer.SetControlValue( cell );
      controlViewer.SetControlAppearance( cell );
      Assert.Equal( "abc", controlViewer.Control.Text );
      Assert.Equal( '#', controlViewer.Control.TextBoxArea.PasswordChar );
    }

    [Fact]
    public void CheckBoxViewerMapsValuesToStatesAndImages()
    {
      CheckBoxViewer viewer = new CheckBoxViewer( new WinCheckBox() );
      // Each value pairs by index with the state below it. The strings parse as bools, and null
      // gives Indeterminate.
      object[] values = { true, false, null, "True", "False" };
      CheckState[] states = { CheckState.Checked, CheckState.Unchecked, CheckState.Indeterminate, CheckState.Checked, CheckState.Unchecked };

      for( int i = 0; i < values.Length; i++ )
      {
        viewer.SetControlValue( NewCell( typeof( bool ), values[ i ] ) );
        Assert.Equal( states[ i ], viewer.Control.CheckState );
      }

      // A string that isn't a bool literal throws instead of falling back to a state.
      Assert.Throws<FormatException>( () => viewer.SetControlValue( NewCell( typeof( bool ), "yes" ) ) );

      CellImageFormatInfo imageFormat = new CellImageFormatInfo( null, "", CultureInfo.InvariantCulture, null, null, Color.White, Color.Black );
      Image checkedImage = viewer.GetImage( true, imageFormat, null );
      Assert.Equal( new Size( 13, 13 ), checkedImage.Size );
      // true and "True" map to the same cached image instance. False has an image of its own.
      Assert.Same( checkedImage, viewer.GetImage( "True", imageFormat, null ) );
      Assert.NotSame( checkedImage, viewer.GetImage( false, imageFormat, null ) );
    }

    [Fact]
    public void RowSelectorPaneLoadsDefaultImagesAndResetsImageIndexes()
    {
      using( ImageList images = RowSelectorPane.GetDefaultImageList() )
      {
        Assert.Equal( 3, images.Images.Count );
      }

      RowSelectorPane pane = new RowSelectorPane();
      int changes = 0;
      pane.CurrentImageIndexChanged += delegate { changes++; };

      pane.CurrentImageIndex = 4;
      Assert.Equal( 4, pane.CurrentImageIndex );
      // int.MinValue reads back as -2. Setting it again raises no event, so only 4 and -2 count as
      // changes.
      pane.CurrentImageIndex = int.MinValue;
      Assert.Equal( -2, pane.CurrentImageIndex );
      pane.CurrentImageIndex = int.MinValue;
      Assert.Equal( 2, changes );
    }
  }
}
