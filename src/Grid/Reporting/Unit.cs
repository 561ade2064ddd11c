namespace Xceed.Grid.Reporting
{
  /// <summary>
  /// Measurement units that UnitConverter converts from or to hundredths of an inch.
  /// </summary>
  public enum Unit
  {
    HundredthsOfAnInch = 0,
    SixteenthsOfAnInch = 1,
    Inches = 2,
    Millimeters = 3,
    Centimeters = 4
  }
}
