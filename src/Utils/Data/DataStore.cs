using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Xceed.Utils.Data
{
  /// <summary>
  /// The values of one field, read by row index from the bound list. An empty field (DBNull)
  /// reads as null.
  /// </summary>
  internal class DataStore
  {
    #region Private data members

    private CurrencyManager m_currencyManager;
    private PropertyDescriptor m_property;

    #endregion

    #region Constructors

    public DataStore( CurrencyManager currencyManager, PropertyDescriptor property )
    {
      m_currencyManager = currencyManager;
      m_property = property;
    }

    #endregion

    #region Public methods

    public object GetData( int row )
    {
      object value = m_property.GetValue( m_currencyManager.List[ row ] );

      if( value == DBNull.Value )
        return null;

      return value;
    }

    #endregion
  }
}
