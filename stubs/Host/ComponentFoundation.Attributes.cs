// Stand-in for the simulation platform's component attributes, which declare the interfaces that a
// component provides and consumes.
using System;

namespace torneTec.Veos.Components.ComponentFoundation.Attributes
{
  [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
  public class MultiPortProviderAttribute : Attribute
  {
    public MultiPortProviderAttribute( Type type )
    {
    }
  }

  [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
  public class MultiPortConsumerAttribute : Attribute
  {
    public MultiPortConsumerAttribute( Type type )
    {
    }
  }
}
