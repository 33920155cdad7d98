using torneTec.Veos.Libraries.DataModel;

namespace torneTec.Veos.Components
{
  /// <summary>
  /// The bus communication interface that the component provides to other components.
  /// </summary>
  public interface IBusCommunication
  {
    IBusCommunicationMaster CreateBusCommunicationMaster( IExecutableApplication application, TriggerRequestCallbackDelegate requestCallback );
  }
}
