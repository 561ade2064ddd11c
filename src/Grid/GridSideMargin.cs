using System;
using System.Drawing;

namespace Xceed.Grid
{
  /// <summary>
  /// The margin at the grid's side, left of the row selector pane. The grid has no groups to
  /// indent, so it is hidden unless shown.
  /// </summary>
  internal class GridSideMargin : GroupMargin
  {
    public GridSideMargin()
    {
    }

    protected GridSideMargin( GridSideMargin template, GroupBase parentGroup )
      : base( template, parentGroup )
    {
    }

    protected internal override GroupMargin CreateInstance( GroupBase parentGroup )
    {
      return new GridSideMargin( this, parentGroup );
    }

    protected override bool DefaultVisible
    {
      get
      {
        return false;
      }
    }

    protected override Color DefaultBackColor
    {
      get
      {
        return SystemColors.Control;
      }
    }

    public override bool IsBackColorAmbient
    {
      get
      {
        return false;
      }
    }
  }
}
