using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml.Serialization;
using Xceed.Grid;
using Xceed.Grid.Reporting;
using Xunit;

namespace Xceed.Tests
{
  public class ReportStyleTests
  {
    private static string ToXml( GridControlReportStyle style )
    {
      StringWriter writer = new StringWriter();
      new XmlSerializer( typeof( GridControlReportStyle ) ).Serialize( writer, style );
      return writer.ToString();
    }

    private static GridControlReportStyle FromXml( string xml )
    {
      return ( GridControlReportStyle )new XmlSerializer( typeof( GridControlReportStyle ) ).Deserialize( new StringReader( xml ) );
    }

    [Fact]
    public void StyleTreeRoundTripsThroughXml()
    {
      GridControlReportStyle style = new GridControlReportStyle();
      style.BackColor = Color.FromArgb( 128, 10, 20, 30 );
      // Zero is set on purpose. After the round trip, IsTopMarginDefined shows that a zero value
      // still counts as defined.
      style.TopMargin = 0;
      style.FixedHeaderRow.ForeColor = Color.Red;
      style.FixedFooterRow.Font = new Font( FontFamily.GenericSansSerif, 9.5f, FontStyle.Bold );
      style.ColumnManagerRow.HorizontalAlignment = HorizontalAlignment.Right;

      RowReportStyle dataRow = new RowReportStyle();
      dataRow.BackgroundImage = new Bitmap( 3, 2 );
      dataRow.BackgroundImageStyle = ImageStyle.Tile;
      dataRow.Trimming = StringTrimming.Character;
      style.DataRows.Add( dataRow );

      GridReportStyle detail = new GridReportStyle();
      detail.TopBorder.Thickness = 2;
      detail.TopBorder.DashStyle = DashStyle.Dot;
      detail.TopBorder.ForeColor = SystemColors.ControlText;
      Assert.NotNull( detail.BottomBorder ); // a border only read stays out of the XML
      detail.SideMarginWidth = 25;
      style.DetailGrids.Add( detail );

      GroupReportStyle group = new GroupReportStyle();
      group.PageBreak = PageBreak.Before;
      group.RowHeight = 40;
      group.RowHeightExpansion = RowHeightExpansion.ExpandToContent;
      group.Collapsed = true;
      group.HeaderRow.Visible = false;
      group.SummaryRow.StatFieldTopBorder.Thickness = 3;
      style.GroupLevels.Add( group );

      string xml = ToXml( style );
      GridControlReportStyle loaded = FromXml( xml );

      // Serializing the loaded tree again must give the same XML, so nothing is added or lost in
      // either direction.
      Assert.Equal( xml, ToXml( loaded ) );
      Assert.Equal( style.BackColor, loaded.BackColor );
      Assert.True( loaded.IsTopMarginDefined );
      Assert.Equal( Color.Red, loaded.FixedHeaderRow.ForeColor );
      Assert.Equal( style.FixedFooterRow.Font, loaded.FixedFooterRow.Font );
      Assert.Equal( new Size( 3, 2 ), loaded.DataRows[ 0 ].BackgroundImage.Size );
      Assert.Equal( SystemColors.ControlText, loaded.DetailGrids[ 0 ].TopBorder.ForeColor );
      Assert.Equal( DashStyle.Dot, loaded.DetailGrids[ 0 ].TopBorder.DashStyle );
      // A value never set stays undefined after loading; it isn't written out with its default.
      Assert.False( loaded.DetailGrids[ 0 ].IsBottomBorderDefined );
      Assert.Equal( PageBreak.Before, loaded.GroupLevels[ 0 ].PageBreak );
      Assert.Equal( 3, loaded.GroupLevels[ 0 ].SummaryRow.StatFieldTopBorder.Thickness );
      Assert.False( loaded.GroupLevels[ 0 ].SummaryRow.IsBackColorDefined );
    }

    [Fact]
    public void CloneKeepsTypeAndLeavesSourceValuesAlone()
    {
      GridControlReportStyle source = new GridControlReportStyle();
      source.ForeColor = Color.Green;
      source.RowHeight = 12;
      source.DataRows.Add( new RowReportStyle() );
      source.DetailGrids.Add( new GridReportStyle() );
      source.GroupLevels.Add( new GroupReportStyle() );

      // Every change below is made on the clone only. The asserts then check that the source's
      // lists and values are untouched.
      GridControlReportStyle clone = ( GridControlReportStyle )source.Clone();
      clone.ForeColor = Color.Blue;
      clone.ResetRowHeight();
      clone.WordWrap = false;
      clone.DataRows.Clear();
      clone.DetailGrids.RemoveAt( 0 );
      clone.GroupLevels.Add( new GroupReportStyle() );

      Assert.Equal( 2, clone.GroupLevelCount );
      // The source keeps one data row, one detail grid and one group level: 1 + 1 + 1 = 3.
      Assert.Equal( 3, source.DataRowCount + source.DetailGridCount + source.GroupLevelCount );
      Assert.Equal( Color.Green, source.ForeColor );
      Assert.Equal( 12, source.RowHeight );
      Assert.False( source.IsWordWrapDefined );
      // Clone returns the derived type, not the base style.
      Assert.IsType<SummaryRowReportStyle>( new SummaryRowReportStyle().Clone() );
    }

    [Fact]
    public void ResetFallsBackToDefaultAndRaisesEvent()
    {
      GridReportStyle style = new GridReportStyle();
      int changes = 0;
      style.TopMarginChanged += delegate { changes++; };
      style.HorizontalAlignmentChanged += delegate { changes++; };

      // The events count as follows: 20 raises one, the repeated 20 raises none, then the reset,
      // Left and -1 raise one each, for 4 in all.
      style.TopMargin = 20;
      style.TopMargin = 20;
      style.ResetTopMargin();
      style.HorizontalAlignment = HorizontalAlignment.Left;
      style.HorizontalAlignment = ( HorizontalAlignment )( -1 );

      Assert.Equal( 4, changes );
      // After the reset the margin reads its default of 5 and is no longer defined.
      Assert.Equal( 5, style.TopMargin );
      // An out-of-range alignment reads back as Default.
      Assert.Equal( HorizontalAlignment.Default, style.HorizontalAlignment );
      Assert.False( style.IsTopMarginDefined );

      RowReportStyle row = new RowReportStyle();
      row.BackgroundImageStyle = ImageStyle.Stretch;
      // Setting None acts as a reset. It reads back as Align and leaves the property undefined.
      row.BackgroundImageStyle = ImageStyle.None;
      Assert.Equal( ImageStyle.Align, row.BackgroundImageStyle );
      Assert.False( row.IsBackgroundImageStyleDefined );
    }

    [Fact]
    public void NegativeSizesThrow()
    {
      GroupReportStyle style = new GroupReportStyle();

      Assert.Throws<ArgumentOutOfRangeException>( () => style.SideMarginWidth = -1 );
      Assert.Throws<ArgumentOutOfRangeException>( () => style.TopMargin = -1 );
      Assert.Throws<ArgumentOutOfRangeException>( () => style.BottomMargin = -1 );
      Assert.Throws<ArgumentOutOfRangeException>( () => style.RowHeight = -1 );
      Assert.Throws<ArgumentOutOfRangeException>( () => style.RowHeightExpansionLimit = -1 );
      Assert.Throws<ArgumentOutOfRangeException>( () => style.TopBorder.Thickness = -1 );
      // The rejected value leaves the property as it was, so it is still undefined.
      Assert.False( style.IsSideMarginWidthDefined );
    }

    /// <summary>
    /// Each case converts to a whole number of hundredths of an inch. 25.4 mm and 2.54 cm are one
    /// inch, or 100. 150 hundredths, 24 sixteenths and 1.5 inches are all 150.
    /// </summary>
    [Theory]
    [InlineData( Unit.Millimeters, 25.4 )]
    [InlineData( Unit.Centimeters, 2.54 )]
    [InlineData( Unit.HundredthsOfAnInch, 150 )]
    [InlineData( Unit.SixteenthsOfAnInch, 24 )]
    [InlineData( Unit.Inches, 1.5 )]
    public void UnitConverterConvertsBothWays( Unit unit, double value )
    {
      UnitConverter converter = new UnitConverter( unit );
      int hundredths = converter.ConvertTo( value );

      Assert.Equal( unit == Unit.Millimeters || unit == Unit.Centimeters ? 100 : 150, hundredths );
      // The conversion back must match the input to 6 decimal places.
      Assert.Equal( value, converter.ConvertFrom( hundredths ), 6 );
      Assert.Throws<InvalidEnumArgumentException>( () => UnitConverter.ToHundredthsOfAnInch( value, ( Unit )99 ) );
    }

    [Fact]
    public void ListsSkipOrRefuseDuplicates()
    {
      GridReportStyle grid = new GridReportStyle();
      GridReportStyleList grids = new GridReportStyleList();
      // AddRange skips the second copy of grid, and the Insert of an item already present adds
      // nothing. The count stays 2 and grid keeps index 0.
      grids.AddRange( new GridReportStyle[] { grid, new GridReportStyle(), grid } );
      grids.Insert( 0, grid );
      Assert.Equal( 2, grids.Count );
      Assert.Equal( 0, grids.IndexOf( grid ) );

      GroupReportStyle group = new GroupReportStyle();
      GroupReportStyleList groups = new GroupReportStyleList();
      Assert.Equal( 0, groups.Add( group ) );
      // A duplicate Add returns -1 instead of an index.
      Assert.Equal( -1, groups.Add( group ) );
      Assert.Equal( 1, groups.Count );

      PropertyNameCollection names = new PropertyNameCollection( typeof( GroupReportStyle ) );
      names.Add( "RowHeight" );
      // A repeated name throws InvalidOperationException. A name that isn't a property of the type
      // throws ArgumentException.
      Assert.Throws<InvalidOperationException>( () => names.Add( "RowHeight" ) );
      Assert.Throws<ArgumentException>( () => names.Add( "NoSuchProperty" ) );
      Assert.Equal( "RowHeight", names[ 0 ] );
    }

    [Fact]
    public void PropertyGridSeesEndUserView()
    {
      GroupReportStyle style = new GroupReportStyle();
      int changes = 0;
      style.BackColorChanged += delegate { changes++; };

      // Only browsable properties are listed, so ClipPartialLine and HeaderRow don't appear to the
      // end user.
      PropertyDescriptorCollection browsable = TypeDescriptor.GetProperties( style, new Attribute[] { BrowsableAttribute.Yes } );
      PropertyDescriptor backColor = browsable[ "BackColor" ];
      Assert.Equal( "Background Color", backColor.DisplayName );
      Assert.Null( browsable[ "ClipPartialLine" ] );
      Assert.Null( browsable[ "HeaderRow" ] );

      backColor.SetValue( style, Color.Yellow );
      Assert.True( backColor.ShouldSerializeValue( style ) );
      backColor.ResetValue( style );
      Assert.False( style.IsBackColorDefined );
      // The set and the reset through the descriptor each raise BackColorChanged once.
      Assert.Equal( 2, changes );

      style.TopBorder.Thickness = 4;
      style.TopBorder.DashStyle = DashStyle.Dash;
      // The converter writes a border as "thickness, dash style".
      Assert.Equal( "4, Dash", browsable[ "TopBorder" ].Converter.ConvertToInvariantString( style.TopBorder ) );
      Assert.Equal( "Line Style", browsable[ "TopBorder" ].Converter.GetProperties( style.TopBorder )[ "DashStyle" ].DisplayName );
    }
  }
}
