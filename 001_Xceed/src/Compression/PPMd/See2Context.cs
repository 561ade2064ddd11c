using System;

namespace Xceed.Compression.PPMd
{
  // Internal use.
  internal class See2Context
  {
    // Statistics to predict if the escape count.
    private const byte PeriodBitCount = 7;

    #region Fields

    public UInt16 Summary;
    public byte Shift;
    public byte Count;

    #endregion

    #region Methods

    public void Initialize( UInt32 initialValue )
    {
      // Summary holds the value scaled by 2 to the power of Shift; an initial value of 5 gives 40.
      this.Shift = 3;
      this.Summary = (UInt16)( initialValue << this.Shift );
      this.Count = 7;
    }

    public UInt32 Mean()
    {
      // Each call takes the current mean out of Summary, so repeated calls without Update keep
      // lowering it.
      UInt32 value = (UInt32)( this.Summary >> this.Shift );
      this.Summary = (UInt16)( this.Summary - value );

      // The result is never zero; a mean of 0 is reported as 1.
      return (UInt32)( value + ( value == 0 ? 1 : 0 ) );
    }

    public void Update()
    {
      if( this.Shift < PeriodBitCount )
      {
        // Once Shift reaches PeriodBitCount the summary is no longer doubled and Count stops
        // changing.
        if( --this.Count == 0 )
        {
          this.Summary = (UInt16)( this.Summary + this.Summary );
          // The next period grows with Shift: with Shift at 3 the count becomes 24 and Shift
          // becomes 4.
          this.Count = (byte)( 3 << this.Shift++ );
        }
      }
    }

    #endregion
  }
}
