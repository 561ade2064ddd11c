using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Xceed.Utils.Data
{
  /// <summary>
  /// Binds to a data source and member through a BindingContext and its CurrencyManager, gives
  /// the item properties as fields with their values by row, and raises DataChanged when the
  /// list or the binding changes.
  /// </summary>
  internal class DataBindingManager : IDisposable
  {
    #region Private data members

    private BindingContext m_bindingContext;
    private CurrencyManager m_currencyManager;
    private object m_dataSource;
    private string m_dataMember = string.Empty;
    private FieldDescriptor[] m_fields = new FieldDescriptor[ 0 ];

    #endregion

    #region Constructors

    public DataBindingManager()
    {
    }

    #endregion

    #region Public properties

    public BindingContext BindingContext
    {
      get
      {
        return m_bindingContext;
      }
      set
      {
        m_bindingContext = value;
      }
    }

    public object DataSource
    {
      get
      {
        return m_dataSource;
      }
    }

    public string DataMember
    {
      get
      {
        return m_dataMember;
      }
    }

    public bool Bound
    {
      get
      {
        return ( m_currencyManager != null );
      }
    }

    public int RowCount
    {
      get
      {
        return ( m_currencyManager == null ) ? 0 : m_currencyManager.List.Count;
      }
    }

    public FieldDescriptor[] Fields
    {
      get
      {
        return m_fields;
      }
    }

    #endregion

    #region Public events

    public event DataChangedEventHandler DataChanged;

    #endregion

    #region Public methods

    public void SetDataBinding( object dataSource, string dataMember )
    {
      // The old currency manager is released first, so it no longer raises ListChanged into this
      // instance once the new source is taken.
      this.Unbind();

      m_dataSource = dataSource;
      // A null member is stored as an empty string, so DataMember never returns null.
      m_dataMember = ( dataMember == null ) ? string.Empty : dataMember;

      // Without a binding context nothing is bound: Bound stays false, Fields is empty and
      // RowCount is 0, yet DataChanged still fires with a Reset.
      if( ( dataSource != null ) && ( m_bindingContext != null ) )
      {
        // The source must be a list, so that the context hands back a CurrencyManager for the
        // cast.
        m_currencyManager = (CurrencyManager)m_bindingContext[ dataSource, m_dataMember ];
        m_currencyManager.ListChanged += new ListChangedEventHandler( this.CurrencyManager_ListChanged );
      }

      // Fields are rebuilt before DataChanged is raised, so handlers already see the new fields.
      this.UpdateFields();
      this.OnDataChanged( new DataChangedEventArgs( DataChangeType.Reset, -1, -1 ) );
    }

    /// <summary>
    /// Returns null for an unknown name, and for any name while nothing is bound.
    /// </summary>
    public FieldDescriptor GetField( string name )
    {
      // Names are compared by ordinal and case-sensitive equality. With duplicate names the first
      // one wins.
      foreach( FieldDescriptor field in m_fields )
      {
        if( field.Name == name )
          return field;
      }

      return null;
    }

    public void Dispose()
    {
      this.Unbind();
      // DataSource and DataMember keep their last values, and no DataChanged is raised.
      m_fields = new FieldDescriptor[ 0 ];
    }

    #endregion

    #region Private methods

    private void Unbind()
    {
      if( m_currencyManager != null )
      {
        // A new delegate removes the handler, because delegates to the same method and target
        // compare equal.
        m_currencyManager.ListChanged -= new ListChangedEventHandler( this.CurrencyManager_ListChanged );
        m_currencyManager = null;
      }
    }

    private void UpdateFields()
    {
      if( m_currencyManager == null )
      {
        m_fields = new FieldDescriptor[ 0 ];
        return;
      }

      // Each DataStore holds this currency manager, so fields kept from before a rebind or reset
      // go stale and must be read again from Fields.
      PropertyDescriptorCollection properties = m_currencyManager.GetItemProperties();
      FieldDescriptor[] fields = new FieldDescriptor[ properties.Count ];

      for( int i = 0; i < fields.Length; i++ )
      {
        fields[ i ] = new FieldDescriptor( properties[ i ], new DataStore( m_currencyManager, properties[ i ] ) );
      }

      m_fields = fields;
    }

    private void OnDataChanged( DataChangedEventArgs e )
    {
      if( this.DataChanged != null )
      {
        this.DataChanged( this, e );
      }
    }

    private void CurrencyManager_ListChanged( object sender, ListChangedEventArgs e )
    {
      DataChangeType changeType;

      switch( e.ListChangedType )
      {
        case ListChangedType.ItemAdded:
          changeType = DataChangeType.ItemAdded;
          break;
        case ListChangedType.ItemDeleted:
          changeType = DataChangeType.ItemDeleted;
          break;
        case ListChangedType.ItemChanged:
          changeType = DataChangeType.ItemChanged;
          break;
        case ListChangedType.ItemMoved:
          changeType = DataChangeType.ItemMoved;
          break;
        default:
          // A reset or a change in the item properties: the fields are read again.
          this.UpdateFields();
          changeType = DataChangeType.Reset;
          break;
      }

      // SetDataBinding raises its own Reset with -1 for both indices, while the other Resets here
      // pass on whatever indices the list gave.
      this.OnDataChanged( new DataChangedEventArgs( changeType, e.NewIndex, e.OldIndex ) );
    }

    #endregion

    #region FieldDescriptor nested class

    /// <summary>
    /// One property of the bound items, with a DataStore that gives its values by row.
    /// </summary>
    public class FieldDescriptor
    {
      private PropertyDescriptor m_property;
      private DataStore m_dataStore;

      public FieldDescriptor( PropertyDescriptor property, DataStore dataStore )
      {
        m_property = property;
        m_dataStore = dataStore;
      }

      public string Name
      {
        get
        {
          return m_property.Name;
        }
      }

      public Type DataType
      {
        get
        {
          return m_property.PropertyType;
        }
      }

      public DataStore DataStore
      {
        get
        {
          return m_dataStore;
        }
      }
    }

    #endregion
  }
}
