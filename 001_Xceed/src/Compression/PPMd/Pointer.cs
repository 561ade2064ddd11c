using System;

namespace Xceed.Compression.PPMd
{
  // Used internally to manipulate memory address similarly to a pointer.
  internal struct Pointer
  {
    /// <summary>
    /// Zero has a null model and memory, so only its address can be compared; dereferencing through
    /// it is not possible.
    /// </summary>
    public static Pointer Zero = new Pointer( null, null, 0 );
    public const int Size = 1;

    #region Fields

    public Model Model;
    public UInt32 Address;
    public byte[] Memory;

    #endregion

    #region Constructors

    /// <summary>
    /// The model and memory are carried along unchanged; only the address takes part in arithmetic
    /// and comparison.
    /// </summary>
    public Pointer( Model model, byte[] memory, UInt32 address )
    {
      this.Model = model;
      this.Memory = memory;
      this.Address = address;
    }

    #endregion

    #region Operators

    #region Conversions

    // Implicit conversion from a MemoryNode.
    public static implicit operator Pointer( MemoryNode memoryNode )
    {
      return new Pointer( memoryNode.Model, memoryNode.Memory, memoryNode.Address );
    }

    // Implicit conversion from a Model.PpmContext.
    public static implicit operator Pointer( Model.PpmContext context )
    {
      return new Pointer( context.Model, context.Memory, context.Address );
    }

    // Implicit conversion from a PpmState.
    public static implicit operator Pointer( PpmState state )
    {
      return new Pointer( state.Model, state.Memory, state.Address );
    }

    #endregion

    // Add to pointer.
    public static Pointer operator +( Pointer pointer, int offset )
    {
      // A negative offset wraps through the uint cast, so Address 10 plus -3 gives 7 and not an
      // overflow.
      pointer.Address = (uint)( pointer.Address + offset );
      return pointer;
    }

    public static Pointer operator +( Pointer pointer, uint offset )
    {
      pointer.Address = pointer.Address + offset;
      return pointer;
    }

    // Prefix increment of the pointer.
    public static Pointer operator ++( Pointer pointer )
    {
      // Pointer is a struct, so this changes a copy and returns it; the caller's variable takes
      // the result of ++.
      ++pointer.Address;
      return pointer;
    }

    // Substract from pointer.
    public static Pointer operator -( Pointer pointer, int offset )
    {
      pointer.Address = (uint)( pointer.Address - offset );
      return pointer;
    }

    public static Pointer operator -( Pointer pointer, uint offset )
    {
      pointer.Address = pointer.Address - offset;
      return pointer;
    }

    // Prefix decrement of the pointer.
    public static Pointer operator --( Pointer pointer )
    {
      pointer.Address -= 1;
      return pointer;
    }

    // Substract two pointers.
    public static uint operator -( Pointer pointer1, Pointer pointer2 )
    {
      // The difference is unsigned, so subtracting a larger address wraps around instead of going
      // negative.
      return pointer1.Address - pointer2.Address;
    }

    // Compare two pointers.
    public static bool operator <( Pointer pointer1, Pointer pointer2 )
    {
      return pointer1.Address < pointer2.Address;
    }

    public static bool operator <=( Pointer pointer1, Pointer pointer2 )
    {
      return pointer1.Address <= pointer2.Address;
    }

    public static bool operator >( Pointer pointer1, Pointer pointer2 )
    {
      return pointer1.Address > pointer2.Address;
    }

    public static bool operator >=( Pointer pointer1, Pointer pointer2 )
    {
      return pointer1.Address >= pointer2.Address;
    }

    public static bool operator ==( Pointer pointer1, Pointer pointer2 )
    {
      // Equality looks only at Address; two pointers into different memory arrays with the same
      // address compare equal.
      return pointer1.Address == pointer2.Address;
    }

    public static bool operator !=( Pointer pointer1, Pointer pointer2 )
    {
      return ( pointer1.Address != pointer2.Address );
    }

    public override bool Equals( object obj )
    {
      if( obj is Pointer )
      {
        Pointer pointer = (Pointer)obj;
        return ( pointer.Address == this.Address );
      }

      // Falls back to the value-type equality for non-Pointer objects, which returns false for
      // unrelated types.
      return base.Equals( obj );
    }

    public override int GetHashCode()
    {
      // Consistent with Equals, which also uses only Address.
      return this.Address.GetHashCode();
    }

    #endregion
  }
}
