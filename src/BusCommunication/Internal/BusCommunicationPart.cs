/*
 * Builds the bus configuration for an application, writes it to a uniquely named file in the
 * component's bus directory, and loads that file into the native master. The using block closes
 * the file before Create has the native side read it.
 */
using System.IO;
using torneTec.Veos.Contracts.BusModel;
using torneTec.Veos.Libraries.DataModel;
using Google.Protobuf;

namespace torneTec.Veos.Components.BusCommunication.Internal
{
  internal class BusCommunicationPart : IBusCommunication
  {
    public IBusCommunicationMaster CreateBusCommunicationMaster( IExecutableApplication application, TriggerRequestCallbackDelegate requestCallback )
    {
      var model = BusCommunicationModel.CreateModel( application );
      var fileName = $"session-{System.Guid.NewGuid():N}.dat";
      var filePath = Path.Combine(BusCommunicationComponent.BusDirectory.FullPath, fileName);
      using( var file = File.Create( filePath ) )
      {
        model.WriteTo( file );
      }
      return BusCommunicationMaster.Create(filePath,
        requestCallback);
    }    
  }
}
