using Xceed.FileSystem;
using Xceed.Compression;

#if LEVEL_ADVANCED || LEVEL_PROFESSIONAL || LEVEL_BASIC

namespace Xceed.Utils.Threading
{
  // Take care of the Error codes
  class MyWindows
  {
    public const uint S_OK = 0;

    public const uint S_FALSE = 1;

    public const uint E_NOTIMPL = 0x80004001;

    public const uint E_NOINTERFACE = 0x80004002;

    public const uint E_ABORT = 0x80004004;

    public const uint E_FAIL = 0x80004005;

    public const uint STG_E_INVALIDFUNCTION = 0x80030001;

    public const uint E_OUTOFMEMORY = 0x8007000E;

    public const uint E_INVALIDARG = 0x80070057;

    public const uint HRESULT_WIN32_ERROR_NEGATIVE_SEEK = 0x80070083;  
  }  
}

#endif
