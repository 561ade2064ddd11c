using System;

namespace Xceed.Grid.Reporting.Design
{
  /// <summary>
  /// The name under which a report style property is shown to the end user, in place of its
  /// programmatic name.
  /// </summary>
  [AttributeUsage( AttributeTargets.Property )]
  public sealed class EndUserDisplayNameAttribute : Attribute
  {
    public EndUserDisplayNameAttribute( string displayName )
    {
      m_displayName = displayName;
    }

    public string DisplayName
    {
      get
      {
        return m_displayName;
      }
    }

    private string m_displayName;
  }
}
