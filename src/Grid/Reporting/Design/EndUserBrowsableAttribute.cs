using System;

namespace Xceed.Grid.Reporting.Design
{
  /// <summary>
  /// False hides a report style property from the end user's property grid.
  /// </summary>
  [AttributeUsage( AttributeTargets.Property )]
  public sealed class EndUserBrowsableAttribute : Attribute
  {
    public EndUserBrowsableAttribute( bool browsable )
    {
      m_browsable = browsable;
    }

    public bool Browsable
    {
      get
      {
        return m_browsable;
      }
    }

    private bool m_browsable;
  }
}
