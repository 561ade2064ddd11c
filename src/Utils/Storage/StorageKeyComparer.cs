/*
 * Orders storage keys by disk number and then by offset. The IComparer paths pass adding as true,
 * so keys placed through them must be non-null and must not overlap, while the public two-argument
 * Compare passes false and only orders them.
 */
#region Namespaces

using System.Collections;
using System.Collections.Generic;
using Xceed.FileSystem;
using Xceed.Utils.Storage;

#endregion Namespaces

namespace Xceed.Utils.Storage
{
  class StorageKeyComparer : IComparer, IComparer< StorageKey >
  {
    #region Constructors

    public StorageKeyComparer()
    {
    }
    #endregion

    #region IComparer interface

    int IComparer.Compare( object x, object y )
    {
      var leftKey = x as StorageKey;
      var rightKey = y as StorageKey;

      return StorageKeyComparer.Compare( leftKey, rightKey, true );
    }
    int IComparer< StorageKey >.Compare( StorageKey leftKey, StorageKey rightKey )
    {
      return StorageKeyComparer.Compare( leftKey, rightKey, true );
    }
    #endregion

    #region Compare static methods
    public static int Compare( StorageKey leftKey, StorageKey rightKey )
    {
      return StorageKeyComparer.Compare( leftKey, rightKey, false );
    }

    /// <summary>
    /// When adding is false, null keys and equal offsets compare as 0. When adding is true, null
    /// or overlapping keys throw FileSystemInternalException; any other exception yields 0.
    /// </summary>
    public static int Compare( StorageKey leftKey, StorageKey rightKey, bool adding )
    {
      try
      {
        if( ( leftKey == null ) || ( rightKey == null ) )
        {
          if( adding )
            throw new FileSystemInternalException( "Invalid item comparison." );

          return 0;
        }

        // Checks for the same instance; two separate keys with equal values go on to the checks
        // below.
        if( leftKey == rightKey )
          return 0;

        if( leftKey.DiskNumber != rightKey.DiskNumber )
        {
          if( leftKey.DiskNumber < rightKey.DiskNumber )
            return -1;

          return 1;
        }

        if( leftKey.Offset < rightKey.Offset )
        {
          // For example, a left key at offset 100 with a total size of 50 ends at 150, which is
          // past a right key at offset 120, so adding throws.
          if( adding && ( leftKey.Offset + leftKey.TotalSize ) > rightKey.Offset )
            throw new FileSystemInternalException( "Overlapping storage keys." );

          return -1;
        }

        if( leftKey.Offset > rightKey.Offset )
        {
          if( adding && ( rightKey.Offset + rightKey.TotalSize ) > leftKey.Offset )
            throw new FileSystemInternalException( "Overlapping storage keys." );

          return 1;
        }

        // Keys share an offset here. Two non-empty keys overlap. One empty key sorts before a
        // non-empty one, and two empty keys are ordered by hash code. This path never returns 0,
        // so distinct keys are never treated as equal.
        if( adding )
        {
          if( ( leftKey.TotalSize > 0 ) && ( rightKey.TotalSize > 0 ) )
            throw new FileSystemInternalException( "Overlapping storage keys." );

          if( ( leftKey.TotalSize + rightKey.TotalSize ) > 0 )
            return ( leftKey.TotalSize == 0 ) ? -1 : 1;

          int leftHashCode = leftKey.GetHashCode();
          int rightHashCode = rightKey.GetHashCode();

          if( leftHashCode < rightHashCode )
            return -1;

          return 1;
        }

        return 0;
      }
      catch( FileSystemInternalException )
      {
        throw;
      }
      catch
      {
        return 0;
      }
    }
    #endregion
  } // StorageKeyComparer
} // Xceed.Utils.Storage namespace
