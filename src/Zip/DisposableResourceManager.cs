using System;
using System.Collections.Generic;

namespace Xceed.Zip
{
  /// <summary>
  /// Keeps one disposable resource per key for a zip handler, made on first use and disposed with
  /// the manager.
  /// </summary>
  internal class DisposableResourceManager : IDisposable
  {
    public T ObtainResource<T>( ZipHandler.DisposableResourceKeys key )
      where T : class, IDisposable, new()
    {
      lock( m_resources )
      {
        IDisposable resource;

        if( !m_resources.TryGetValue( key, out resource ) )
        {
          resource = new T();
          m_resources.Add( key, resource );
        }

        return ( T )resource;
      }
    }

    public void Dispose()
    {
      lock( m_resources )
      {
        foreach( IDisposable resource in m_resources.Values )
          resource.Dispose();

        m_resources.Clear();
      }
    }

    private Dictionary<ZipHandler.DisposableResourceKeys, IDisposable> m_resources = new Dictionary<ZipHandler.DisposableResourceKeys, IDisposable>();
  }
}
