using torneTec.Veos.Libraries.SimulationCore.Timers;

namespace torneTec.Veos.Components
{
  /// <summary>
  /// A listener that is told when a bus event on one of its clusters begins and ends.
  /// </summary>
  public interface IBusCommunicationCallbacks
  {
    void OnBusEventBegins( SimulationTime time, int clusterId );

    void OnBusEventEnds();
  }
}
