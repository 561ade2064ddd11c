/*
 * Holds a reference on the item handler's StorageHandler for as long as the token is alive: the
 * reference is added when the token is built and released by the first Dispose. Reading
 * ItemHandler after disposal throws.
 */
#region Namespaces

using System;
using Xceed.Utils.Storage;

#endregion Namespaces

namespace Xceed.Utils.Storage
{
  class StorageItemHandlerToken< ItemHandlerType > : IDisposable
    where ItemHandlerType : StorageItemHandler
  {
    ItemHandlerType m_itemHandler;
    bool m_disposed;

    #region Constructors

    public StorageItemHandlerToken( ItemHandlerType itemHandler )
    {
      if( itemHandler == null )
        throw new ArgumentNullException( "itemHandler" );

      m_itemHandler = itemHandler;
      m_itemHandler.Handler.AddReference();
    }
    #endregion

    #region ItemHandler property

    public ItemHandlerType ItemHandler
    {
      get
      {
        // Locking on the item handler orders this check against Dispose. A repeated Dispose
        // releases nothing more.
        lock( m_itemHandler )
        {
          if( m_disposed )
            throw new ObjectDisposedException( "StorageItemHandlerToken" );

          return m_itemHandler;
        }
      }
    }
    #endregion

    #region IDisposable interface

    void IDisposable.Dispose()
    {
      lock( m_itemHandler )
      {
        if( !m_disposed )
        {
          m_disposed = true;
          m_itemHandler.Handler.ReleaseReference();
        }
      }
    }
    #endregion
  } // StorageItemHandlerToken
} // Xceed.Utils.Storage namespace
