using System;

namespace Xceed.Compression.PPMd
{
  // Used internally to represent a "next state".
  // A PPM context is made up of many states.
  internal struct PpmState
  {
    /// <summary>
    /// Zero has a null model, so its Memory is also null.
    /// </summary>
    public static PpmState Zero = new PpmState( null, 0 );
    /// <summary>
    /// Each state takes 6 bytes in model memory; every step of the indexer and the operators moves
    /// the address by this size.
    /// </summary>
    public const int Size = 6;

    #region Fields

    public Model Model;
    public UInt32 Address;
    public byte[] Memory;

    #endregion

    #region Constructors

    public PpmState( Model model, UInt32 address )
    {
      byte[] memory = null;
      if( model != null )
      {
        // The memory array is taken from the model, so a state built from a Pointer uses the
        // model's memory and not the pointer's array.
        memory = model.Memory;
      }

      this.Model = model;
      this.Memory = memory;
      this.Address = address;
    }

    #endregion

    #region Properties

    public PpmState this[ int offset ]
    {
      get
      {
        // Index 2 from address 100 gives the state at 100 + 2 * 6 = 112.
        return new PpmState( this.Model, (UInt32)( this.Address + ( offset * 6 ) ) );
      }
    }

    #endregion

    #region Operators

    // Implicit conversion from a Pointer.
    public static implicit operator PpmState( Pointer pointer )
    {
      return new PpmState( pointer.Model, pointer.Address );
    }

    // Add to state pointer.
    public static PpmState operator +( PpmState state, int offset )
    {
      // A negative offset wraps through the uint cast, so address 30 plus -2 gives 18.
      state.Address = (UInt32)( state.Address + ( offset * 6 ) );
      return state;
    }

    // Prefix increment of the state pointer.
    public static PpmState operator ++( PpmState state )
    {
      state.Address += 6;
      return state;
    }

    // Substract from state pointer.
    public static PpmState operator -( PpmState state, int offset )
    {
      state.Address = (UInt32)( state.Address - ( offset * 6 ) );
      return state;
    }

    // Prefix decrement of state pointer.
    public static PpmState operator --( PpmState state )
    {
      state.Address -= 6;
      return state;
    }

    // Compare two state pointers.
    public static bool operator <=( PpmState state1, PpmState state2 )
    {
      return state1.Address <= state2.Address;
    }

    public static bool operator >=( PpmState state1, PpmState state2 )
    {
      return state1.Address >= state2.Address;
    }

    public static bool operator ==( PpmState state1, PpmState state2 )
    {
      // Equality uses only Address, the same rule Pointer follows.
      return state1.Address == state2.Address;
    }

    public static bool operator !=( PpmState state1, PpmState state2 )
    {
      return ( state1.Address != state2.Address );
    }

    public override bool Equals( object obj )
    {
      if( obj is PpmState )
      {
        PpmState state = (PpmState)obj;
        return ( state.Address == this.Address );
      }

      return base.Equals( obj );
    }

    public override int GetHashCode()
    {
      return this.Address.GetHashCode();
    }

    #endregion
  }
}
