using System;
using System.IO;

using Xceed.FileSystem;

namespace Xceed.Utils.Files
{
  /// <summary>
  /// A working file that is written in full and then committed over the file it matches. It is made
  /// beside the matching file, so the commit stays on the same volume, or in the alternate working
  /// folder when that fails. Disposing an uncommitted file deletes it.
  /// </summary>
  internal class CommitFile : IDisposable
  {
    public CommitFile( AbstractFile matchingFile, AbstractFolder alternateWorkingFolder )
    {
      if( matchingFile == null )
        throw new ArgumentNullException( "matchingFile" );

      m_matchingFile = matchingFile;

      try
      {
        m_workingFile = matchingFile.ParentFolder.CreateTempFile();
      }
      catch
      {
        if( alternateWorkingFolder == null )
          throw;

        m_workingFile = alternateWorkingFolder.CreateTempFile();
      }
    }

    /// <summary>
    /// The file committed over; set before the commit, it changes which file that is.
    /// </summary>
    public AbstractFile MatchingFile
    {
      get { return m_matchingFile; }
      set { m_matchingFile = value; }
    }

    public AbstractFile WorkingFile
    {
      get { return m_workingFile; }
    }

    public Stream OpenWrite()
    {
      if( m_workingFile.Exists )
        return m_workingFile.OpenWrite( true );

      return m_workingFile.CreateWrite();
    }

    /// <summary>
    /// Replaces the matching file with the working file's contents.
    /// </summary>
    public void Commit()
    {
      if( m_committed )
        throw new InvalidOperationException( "The file is already committed." );

      m_workingFile.MoveTo( m_matchingFile, true );
      m_committed = true;
      m_matchingFile.Refresh();
    }

    public void Dispose()
    {
      if( !m_committed )
      {
        m_committed = true;

        try
        {
          if( m_workingFile.Exists )
            m_workingFile.Delete();
        }
        catch
        {
        }
      }
    }

    private AbstractFile m_matchingFile;
    private AbstractFile m_workingFile;
    private bool m_committed;
  }
}
