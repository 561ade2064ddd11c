using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

#if NETFRAMEWORK && ( LEVEL_ADVANCED || LEVEL_PROFESSIONAL )

namespace Xceed.Utils.Threading
{
  class Log
  {
    private static TextWriter mg_textWriter = null;
    private static Object mg_lock = new Object();

    public static TextWriter TraceWriter
    {
      get
      {
        return mg_textWriter;
      }
      set
      {
        mg_textWriter = value;
      }
    }

    [Conditional("DEBUG")]
    public static void WriteLine( string format, params object[] arg0 )
    {
      if( mg_textWriter != null )
      {
        lock( mg_lock )
        {
          mg_textWriter.WriteLine( format, arg0 );
        }
      }

      string.Format( format, arg0 );
    }
  }
}

#endif
