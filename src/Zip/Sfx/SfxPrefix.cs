using System;

using Xceed.FileSystem;

namespace Xceed.Zip.Sfx
{
  /// <summary>
  /// The self-extractor written in front of an archive (ZipArchive.SfxPrefix): the caller's
  /// executable stub, whose bytes come first in the zip file.
  /// </summary>
  public class SfxPrefix
  {
    public SfxPrefix( AbstractFile executable )
    {
      if( executable == null )
        throw new ArgumentNullException( "executable" );

      m_executable = executable;
    }

    public AbstractFile Executable
    {
      get { return m_executable; }
    }

    private AbstractFile m_executable;
  }
}
