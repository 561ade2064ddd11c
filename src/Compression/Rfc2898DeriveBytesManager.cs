/*
 * Caches password-and-salt records in a list kept sorted by RecordComparer, so lookups and inserts
 * use binary search under a single lock. Callers look up a record by password and salt, or by
 * password and salt length only. They derive any missing keys themselves and then add the record
 * with CacheRfc2898DeriveBytesData. Explicit disposal zeroes each cached encryption key before
 * emptying the list, while the finalizer only drops the list.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Compression
{
  public class Rfc2898DeriveBytesManager : IDisposable
  {
    // Methods
    public Rfc2898DeriveBytesManager()
    {
      m_lock = new object();
      m_data = new List<Rfc2898DeriveBytesRecord>();
    }

    ~Rfc2898DeriveBytesManager()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool explicitDispose)
    {
      // A null list marks disposal as done, so a second Dispose does nothing.
      if (m_data != null)
      {
        if (explicitDispose)
        {
          lock (m_lock)
          {
            foreach (Rfc2898DeriveBytesRecord derivedData in m_data)
            {
              Array.Clear(derivedData.EncryptionKey, 0, derivedData.EncryptionKey.Length);
            }

            m_data.Clear();
          }
        }

        m_data = null;
      }
    }

    public bool FindRfc2898DeriveBytesData(byte[] password, int saltLength, out Rfc2898DeriveBytesRecord record)
    {
      // The zero-filled salt only carries the length, because the partial comparer ignores salt
      // contents. The full ordering sorts by password, then salt length, then salt bytes, so all
      // records sharing a password and length sit next to each other. The search lands on one of
      // them, but which one is not defined.
      byte[] refSalt = new byte[saltLength];
      int index = FindRfc2898DeriveBytesData(password, refSalt, m_partialRecordComparer, out record);
      return (index >= 0);
    }

    public bool FindRfc2898DeriveBytesData(byte[] password, byte[] salt, out Rfc2898DeriveBytesRecord record)
    {
      int index = FindRfc2898DeriveBytesData(password, salt, m_recordComparer, out record);
      return (index >= 0);
    }

    protected int FindRfc2898DeriveBytesData(
        byte[] password,
        byte[] salt,
        IComparer<Rfc2898DeriveBytesRecord> comparer,
        out Rfc2898DeriveBytesRecord record)
    {
      // If nothing matches, the caller gets back this probe record instead of null.
      record = new Rfc2898DeriveBytesRecord(password, salt);

      lock (m_lock)
      {
        int index = m_data.BinarySearch(record, comparer);
        if (index >= 0)
        {
          record = m_data[index];
        }

        return index;
      }
    }

    public void CacheRfc2898DeriveBytesData(Rfc2898DeriveBytesRecord record)
    {
      lock (m_lock)
      {
        int index = m_data.BinarySearch(record, m_recordComparer);
        if (index < 0)
        {
          // The bitwise complement of a negative result is the insertion point that keeps the list
          // sorted. A record that is already cached is left in place and not added twice.
          index = ~index;

          this.m_data.Insert(index, record);
        }
      }
    }

    /// <summary>
    /// Returns false with a new record whose keys are still null. The caller fills them in and
    /// then caches the record, so no other caller ever gets a record without keys.
    /// </summary>
    public bool ObtainRfc2898DeriveBytesData(byte[] password, byte[] salt, out Rfc2898DeriveBytesRecord record)
    {
      record = new Rfc2898DeriveBytesRecord(password, salt);

      bool found;

      lock (m_lock)
      {
        int index = m_data.BinarySearch(record, m_recordComparer);
        if (index >= 0)
        {
          record = m_data[index];
          found = true;
        }
        else
        {
          found = false;
        }
      }

      return (found);
    }

    // Fields
    private List<Rfc2898DeriveBytesRecord> m_data;
    private object m_lock;
    /// <summary>
    /// The full comparer orders by password, then salt length, then salt bytes. The partial
    /// comparer stops after the length.
    /// </summary>
    protected static RecordComparer m_recordComparer = new RecordComparer(true);
    protected static RecordComparer m_partialRecordComparer = new RecordComparer(false);

    // Nested Types
    protected class RecordComparer : IComparer<Rfc2898DeriveBytesRecord>
    {
      private bool m_saltFullCompare;

      public RecordComparer(bool saltFullCompare)
      {
        this.m_saltFullCompare = saltFullCompare;
      }

      // Methods
      private static int CompareArrays(byte[] a1, byte[] a2)
      {
        if (ReferenceEquals(a1, a2))
        {
          return 0;
        }
        else if ((a1 == null) || (a2 == null))
        {
          return -1;
        }

        // Length decides first, so a shorter array sorts before a longer one whatever its
        // contents. For example, {9} sorts before {1,0}.
        int lengthDif = a1.Length - a2.Length;
        if (lengthDif != 0)
        {
          return lengthDif;
        }

        for (int i = 0; i < a1.Length; ++i)
        {
          int dif = a1[i] - a2[i];
          if (dif != 0)
          {
            return dif;
          }
        }

        return 0;
      }

      public int Compare(Rfc2898DeriveBytesRecord x, Rfc2898DeriveBytesRecord y)
      {
        int dif = CompareArrays(x.Password, y.Password);
        if (dif == 0)
        {
          byte[] xSalt = x.Salt;
          byte[] ySalt = y.Salt;

          // A null salt sorts before a non-null salt.
          if (xSalt == null)
          {
            if (ySalt != null)
            {
              dif = -1;
            }
          }
          else if (ySalt == null)
          {
            dif = 1;
          }
          else
          {
            int xSaltLength = xSalt.Length;
            dif = xSaltLength - ySalt.Length;

            if ((dif == 0) && this.m_saltFullCompare)
            {
              for (int i = 0; i < xSaltLength; ++i)
              {
                dif = xSalt[i] - ySalt[i];
                if (dif != 0)
                {
                  break;
                }
              }
            }
          }
        }

        return (dif);
      }
    }
  }
}
