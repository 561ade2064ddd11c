/*
 * Event data for a failure on an item: the exception raised and the action chosen in response,
 * with the setters guarding both values.
 */
using System;
using Xceed.FileSystem;

namespace Xceed.FileSystem
{
  public class ItemExceptionEventArgs : FileSystemEventArgs
  {
    protected Exception m_exception;
    protected ItemExceptionAction m_action;

    public Exception Exception
    {
      get
      {
        return m_exception;
      }
      set
      {
        if( value == null )
          throw new ArgumentNullException();

        m_exception = value;
      }
    }

    public ItemExceptionAction Action
    {
      get
      {
        return m_action;
      }
      set
      {
        // Enum.IsDefined rejects any integer cast into the enum that matches no named member.
        if( !Enum.IsDefined( typeof( ItemExceptionAction ), value ) )
          throw new ArgumentException( "Unknown ItemExceptionAction value provided.", "Action" );

        m_action = value;
      }
    }
  }
}
