using torneTec.Veos.Libraries.SimulationCore.Timers;

namespace torneTec.Veos.Components
{
  /// <summary>
  /// Drives the native bus module for the model of one application.
  /// </summary>
  public interface IBusCommunicationMaster
  {
    string ModelFilePath { get; }

    void Connect();

    void Disconnect();

    void Reset();

    void Step( SimulationTime currentTime );

    void ConnectBusEvent( IBusCommunicationCallbacks callbackProvider, string processId );

    void DisconnectBusEvent( IBusCommunicationCallbacks callbackProvider );
  }
}
