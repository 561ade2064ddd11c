using System;
using System.Drawing;
using Xceed.Grid.Viewers;

namespace Xceed.Grid
{
  /// <summary>
  /// A column of the grid: the field it shows, its width, and the viewer that paints its cells.
  /// </summary>
  public class Column : GridElement
  {
    private string m_fieldName;
    private Type m_dataType;
    private int m_width = 75;
    private CellViewerManager m_cellViewerManager;

    public Column( string fieldName, Type dataType )
    {
      if( fieldName == null )
        throw new ArgumentNullException( "fieldName" );

      m_fieldName = fieldName;
      m_dataType = ( dataType == null ) ? typeof( object ) : dataType;
    }

    protected Column( Column template )
      : base( template )
    {
      m_fieldName = template.m_fieldName;
      m_dataType = template.m_dataType;
      m_width = template.m_width;
      m_cellViewerManager = template.m_cellViewerManager;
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
