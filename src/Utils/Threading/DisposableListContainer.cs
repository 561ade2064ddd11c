using System;
using System.Collections.Generic;

namespace Xceed.Utils.Threading {
    /// <summary>
    /// A list that owns its items: disposing it disposes each of them.
    /// </summary>
    internal class DisposableListContainer<T> : IDisposable where T : IDisposable {
        public List<T> List {
            get { return m_list; }
        }

        public void Dispose() {
            foreach( T item in m_list ) {
                if( item != null )
                    item.Dispose();
            }

            m_list.Clear();
        }

        List<T> m_list = new List<T>();
    }
}
