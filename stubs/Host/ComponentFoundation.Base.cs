// Stand-in for the simulation platform's component foundation: a container of parts and the
// lifecycle steps that the host runs, with only what the bus communication component calls.
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
  /// <summary>
  /// Holds the parts that components provide; the host adds the parts of other components.
  /// </summary>
  public class ComponentContainer
  {
    private readonly List<object> parts = new List<object>();

    public void Add( object part )
    {
      parts.Add( part );
    }

    /// <summary>
    /// The first part of the given type, or null when there is none.
    /// </summary>
    public T GetProvidedComponentPart<T>()
    {
      return parts.OfType<T>().FirstOrDefault();
    }
  }

  public abstract class ComponentBase
  {
    public ComponentContainer Container { get; } = new ComponentContainer();

    /// <summary>
    /// Runs the startup steps in the host's order.
    /// </summary>
    public void Start()
    {
      ConnectRequiredInternal();
      CreateParts();
      StartupCompletedImpl();
    }

    public void ShutDown()
    {
      StartShutDownImpl();
    }

    protected abstract void ConnectRequiredInternal();

    protected abstract void CreateParts();

    protected virtual void StartupCompletedImpl()
    {
    }

    protected virtual void StartShutDownImpl()
    {
    }

    protected T CreateIncludedComponentPart<T>() where T : new()
    {
      var part = new T();
      Container.Add( part );
      return part;
    }
  }
}
