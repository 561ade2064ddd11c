using System;

namespace Xceed.Grid
{
  /// <summary>
  /// A group of rows that margins are built for. The grid does not group its rows, so its margins
  /// are made with no group.
  /// </summary>
  public abstract class GroupBase : GridElement
  {
  }
}
