using System;
using System.ComponentModel;
using System.Drawing;
using Xceed.Grid.Viewers;

namespace Xceed.Grid
{
  /// <summary>
  /// A column of the grid: the field it shows, its width, and the viewer that paints its cells.
  /// Fixed columns stay at the left while the other columns scroll.
  /// </summary>
  public class Column : GridElement
  {
    private string m_fieldName;
    private Type m_dataType;
    private int m_width = 75;
    private bool m_fixed;
    private CellViewerManager m_cellViewerManager;
    private PropertyDescriptor m_propertyDescriptor;

    public Column( string fieldName, Type dataType )
    {
      if( fieldName == null )
        throw new ArgumentNullException( "fieldName" );

      m_fieldName = fieldName;
      m_dataType = ( dataType == null ) ? typeof( object ) : dataType;
    }

    /// <summary>
    /// A column bound to a field of the grid's data source.
    /// </summary>
    internal Column( PropertyDescriptor propertyDescriptor )
      : this( propertyDescriptor.Name, propertyDescriptor.PropertyType )
    {
      m_propertyDescriptor = propertyDescriptor;
    }

    /// <summary>
    /// Copies the template's settings and binding; the viewer is shared.
    /// </summary>
    protected internal Column( Column template )
      : base( template )
    {
      m_fieldName = template.m_fieldName;
      m_dataType = template.m_dataType;
      m_width = template.m_width;
      m_fixed = template.m_fixed;
      m_cellViewerManager = template.m_cellViewerManager;
      m_propertyDescriptor = template.m_propertyDescriptor;
    }

    internal PropertyDescriptor PropertyDescriptor
    {
      get
      {
        return m_propertyDescriptor;
      }
      set
      {
        m_propertyDescriptor = value;
      }
    }

    public string FieldName
    {
      get
      {
        return m_fieldName;
      }
    }

    public Type DataType
    {
      get
      {
        return m_dataType;
      }
    }

    public int Width
    {
      get
      {
        return m_width;
      }
      set
      {
        if( value < 0 )
          throw new ArgumentOutOfRangeException( "Width" );

        m_width = value;
        this.Invalidate();
      }
    }

    public bool Fixed
    {
      get
      {
        return m_fixed;
      }
      set
      {
        m_fixed = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// The width that shows the content of every data row's cell of this column whole.
    /// </summary>
    public int GetFittedWidth()
    {
      int width = 0;

      if( m_gridControl == null )
        return width;

      int index = m_gridControl.Columns.IndexOf( this );

      foreach( DataRow row in m_gridControl.DataRows )
        width = Math.Max( width, this.CellViewerManager.GetFittedWidth( row.Cells[ index ] ) );

      return width;
    }

    /// <summary>
    /// Unset, bool columns get a CheckBoxViewer, image columns an ImageViewer and the others a
    /// TextViewer. Assigning null goes back to that default.
    /// </summary>
    public CellViewerManager CellViewerManager
    {
      get
      {
        if( m_cellViewerManager == null )
        {
          Type type = Nullable.GetUnderlyingType( m_dataType );

          if( type == null )
            type = m_dataType;

          if( type == typeof( bool ) )
            m_cellViewerManager = new CheckBoxViewer();
          else if( typeof( Image ).IsAssignableFrom( type ) )
            m_cellViewerManager = new ImageViewer();
          else
            m_cellViewerManager = new TextViewer();
        }

        return m_cellViewerManager;
      }
      set
      {
        m_cellViewerManager = value;
        this.Invalidate();
      }
    }
  }
}
