using System.Collections.Generic;

namespace Xceed.Utils.Collections
{
  /// <summary>
  /// A thread-safe pool of reusable objects. Obtain hands out a pooled object or creates one;
  /// Release resets an object and gives it back to the pool.
  /// </summary>
  internal abstract class ObjectCache<T> where T : class
  {
    public T Obtain()
    {
      lock( m_objects )
      {
        if( m_objects.Count > 0 )
          return m_objects.Pop();
      }

      return this.CreateObject();
    }

    public void Release( T value )
    {
      if( value == null )
        return;

      this.ResetObject( value );

      lock( m_objects )
      {
        m_objects.Push( value );
      }
    }

    protected abstract T CreateObject();

    protected virtual void ResetObject( T value )
    {
    }

    private Stack<T> m_objects = new Stack<T>();
  }
}
