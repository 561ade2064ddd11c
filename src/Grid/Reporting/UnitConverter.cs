using System;
using System.ComponentModel;



namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// Converts a value from or to hundredths of an inch (0.01").
  /// </summary>
  public sealed class UnitConverter
  {
    private Unit m_baseUnit;

    /// <summary>
    /// Initializes a new instance of the UnitConverter class that uses
    /// the specified base measurement unit.
    /// </summary>
    /// <param name="baseUnit">The unit that is used when converting a value from or to hundredths of an inch.</param>
    public UnitConverter( Unit baseUnit )
    {
      m_baseUnit = baseUnit;
    }

    /// <summary>
    /// Gets or sets the base measurement unit used when converting a value from or to hundredths of an inch.
    /// </summary>
    public Unit BaseUnit
    {
      get
      {
        return m_baseUnit;
      }
      set
      {
        m_baseUnit = value;
      }
    }

    /// <summary>
    /// Converts a value from the base measurement unit to hundredths of an inch.
    /// </summary>
    /// <param name="value">The value to convert, in the base measurement unit.</param>
    /// <returns>The converted value.</returns>
    public int ConvertTo( double value )
    {
      return UnitConverter.ToHundredthsOfAnInch( value, m_baseUnit );
    }

    /// <summary>
    /// Converts a value from hundredths of an inch to the base measurement unit.
    /// </summary>
    /// <param name="value">The value to convert, in hundredths of an inch.</param>
    /// <returns>The converted value.</returns>
    public double ConvertFrom( int value )
    {
      return UnitConverter.FromHundredthsOfAnInch( value, m_baseUnit );
    }

    /// <summary>
    /// Converts a value to hundredths of an inch.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="sourceUnit">The base measurement unit used by the value to convert.</param>
    /// <returns>The specified value converted into hundredths of an inch.</returns>
    public static int ToHundredthsOfAnInch( double value, Unit sourceUnit )
    {
      // Every unit is converted through hundredths of an inch. One hundredth is 0.254 mm, 0.0254
      // cm or 0.16 sixteenths.
      switch( sourceUnit )
      {
        case Unit.Millimeters:
          // Math.Round rounds a midpoint to the even neighbor. For example, 0.381 mm is 1.5
          // hundredths and gives 2, while 0.635 mm is 2.5 hundredths and also gives 2.
          return ( int )Math.Round( value / 0.254 );

        case Unit.Centimeters:
          return ( int )Math.Round( value / 0.0254 );

        case Unit.HundredthsOfAnInch:
          return ( int )Math.Round( value );

        case Unit.SixteenthsOfAnInch:
          // One sixteenth is 6.25 hundredths, so 3 sixteenths is 18.75 and rounds to 19.
          return ( int )Math.Round( value * 6.25 );

        case Unit.Inches:
          return ( int )Math.Round( value * 100 );

        // Any value not named in Unit, such as one cast from an integer, throws here.
        default:
          throw new InvalidEnumArgumentException( "The specified source unit is not valid." );
      }
    }

    /// <summary>
    /// Converts a value from hundredths of an inch.
    /// </summary>
    /// <param name="value">The value to convert, in hundredths of an inch.</param>
    /// <param name="destinationUnit">The base measurement unit.</param>
    /// <returns>The specified value converted into the base measurement unit.</returns>
    public static double FromHundredthsOfAnInch( int value, Unit destinationUnit )
    {
      // No rounding is done here, so a round trip can differ from the input. For example, 1 mm
      // becomes 4 hundredths, which converts back to 1.016 mm.
      switch( destinationUnit )
      {
        case Unit.Millimeters:
          return value * 0.254;

        case Unit.Centimeters:
          return value * 0.0254;

        case Unit.HundredthsOfAnInch:
          return value;

        case Unit.SixteenthsOfAnInch:
          return value / 6.25;

        case Unit.Inches:
          // The 100d literal forces floating-point division. With integer division, 150 would give
          // 1 instead of 1.5.
          return value / 100d;

        default:
          throw new InvalidEnumArgumentException( "The destination unit is not valid." );
      }
    }
  }
}
