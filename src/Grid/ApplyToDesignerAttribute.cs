using System;

namespace Xceed.Grid
{
  /// <summary>
  /// Tells whether a property set in the designer also applies to the grid shown in the designer.
  /// </summary>
  [AttributeUsage( AttributeTargets.Property )]
  public sealed class ApplyToDesignerAttribute : Attribute
  {
    private bool m_applyToDesigner;

    public ApplyToDesignerAttribute( bool applyToDesigner )
    {
      m_applyToDesigner = applyToDesigner;
    }

    public bool ApplyToDesigner
    {
      get
      {
        return m_applyToDesigner;
      }
    }
  }
}
