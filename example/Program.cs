using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Xceed;
using Xceed.Editors;
using Xceed.FileSystem;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using Xceed.Zip;

namespace Example
{
  /// <summary>
  /// With no argument, shows a form with a grid and a combo box. With "zip ARCHIVE FILE...", copies
  /// the files into the archive and lists its entries; the licence key comes from LICENSE_KEY.
  /// </summary>
  internal static class Program
  {
    [STAThread]
    private static int Main( string[] args )
    {
      // With fewer than two arguments, or a first argument other than "zip", the form opens. "zip
      // ARCHIVE" with no files still lists the archive.
      if( ( args.Length >= 2 ) && ( args[ 0 ] == "zip" ) )
        return Program.Zip( args );

      Application.EnableVisualStyles();
      Application.Run( Program.CreateForm() );
      return 0;
    }

    private static int Zip( string[] args )
    {
      // Set before any Xceed type is used. An unset variable gives null. A LicenseException from
      // the calls below ends with exit code 1.
      Licenser.LicenseKey = Environment.GetEnvironmentVariable( "LICENSE_KEY" );

      try
      {
        ZipArchive archive = new ZipArchive( new DiskFile( args[ 1 ] ) );

        // Files from the third argument on are copied in argument order.
        for( int i = 2; i < args.Length; i++ )
          new DiskFile( args[ i ] ).CopyTo( archive, true );

        foreach( FileSystemItem item in archive.GetItems( true ) )
        {
          // Items that are not ZippedFile are skipped.
          ZippedFile file = item as ZippedFile;

          if( file != null )
            Console.WriteLine( "{0}\t{1}\t{2}", file.FullName, file.Size, file.CompressedSize );
        }

        // Exceptions other than LicenseException are not caught here.
        return 0;
      }
      catch( LicenseException except )
      {
        Console.Error.WriteLine( except.Message );
        return 1;
      }
    }

    private static Form CreateForm()
    {
      // Products refer to these rows through Category, which holds an Id from 1 to 3.
      DataTable categories = new DataTable( "Categories" );
      categories.Columns.Add( "Id", typeof( int ) );
      categories.Columns.Add( "Name", typeof( string ) );
      categories.Rows.Add( 1, "Fruit" );
      categories.Rows.Add( 2, "Vegetable" );
      categories.Rows.Add( 3, "Grain" );

      DataTable products = new DataTable( "Products" );
      products.Columns.Add( "Name", typeof( string ) );
      products.Columns.Add( "InStock", typeof( bool ) );
      products.Columns.Add( "Category", typeof( int ) );
      products.Rows.Add( "Apple", true, 1 );
      products.Rows.Add( "Carrot", false, 2 );
      products.Rows.Add( "Rice", true, 3 );
      products.Rows.Add( "Pear", true, 1 );

      Form form = new Form();
      form.Text = "Example";
      form.ClientSize = new Size( 420, 260 );

      WinComboBox comboBox = new WinComboBox();
      comboBox.Dock = DockStyle.Top;
      comboBox.DataSource = categories;
      comboBox.ValueMember = "Id";
      comboBox.DisplayFormat = "%Name%";

      GridControl grid = new GridControl();
      grid.Dock = DockStyle.Fill;
      form.Controls.Add( grid );
      // Docking goes in reverse order of the Controls collection. The combo box, added last, takes
      // the top, and the grid fills what is left.
      form.Controls.Add( comboBox );
      grid.DataSource = products;
      // This runs after DataSource is set, because the columns are looked up by field name.
      grid.Columns[ "InStock" ].CellViewerManager = new CheckBoxViewer();
      // A Category cell is matched against Id and shown as the Name of that category.
      grid.Columns[ "Category" ].CellViewerManager = new ComboBoxViewer( categories, "", "Id", "%Name%" );
      grid.RowSelectorPane.Visible = true;

      return form;
    }
  }
}
