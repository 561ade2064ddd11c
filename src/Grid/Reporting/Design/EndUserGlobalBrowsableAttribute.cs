using System;

namespace Xceed.Grid.Reporting.Design
{
  /// <summary>
  /// False leaves a report style property out when the end user edits the settings shared by all
  /// report elements at once; it stays visible on the element's own style.
  /// </summary>
  [AttributeUsage( AttributeTargets.Property )]
  public sealed class EndUserGlobalBrowsableAttribute : Attribute
  {
    public EndUserGlobalBrowsableAttribute( bool browsable )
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
