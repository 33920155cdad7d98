/*
 * Turns an executable application into a protobuf BusConfiguration that describes every bus
 * connector and the clusters it attaches to. CreateModel walks the connectors of the application
 * processes and target machines and dispatches on protocol to one builder per bus type. Each
 * builder fills an access request with identity, owner and baud rate, then links it to a cluster
 * or to a default channel. A HashSet of clusters shared by all four builders ensures each cluster
 * is written once and gets one handle id from the configuration's running MaxHandleId counter.
 */
using torneTec.Veos.Contracts.BusModel;
using torneTec.Veos.Libraries.DataModel;
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Veos.Components.BusCommunication.Internal
{
  internal sealed class BusCommunicationModel
  {
    private const string DefaultChannelName = "Lookback Channel";
    /// <summary>
    /// Collects all requests and clusters across the builder calls. CreateModel returns this object
    /// itself.
    /// </summary>
    private readonly BusConfiguration busConfiguration = new BusConfiguration();
    private readonly HashSet<IBusCluster> clusters;

    public BusCommunicationModel()
    {
      clusters = new HashSet<IBusCluster>();
    }

    private void CreateAndSetupCanConnector( IBusConnector connector )
    {
      var request = new BusConfiguration.Types.CanAccessRequest
      {
        Name = connector.Name,
        UniqueId = connector.Id.ToString(),
        ApplicationId = connector.Parent.Id.ToString(),
        HandleId = (int)connector.HandleId
      };
      // The cast throws InvalidCastException if a CAN connector carries settings of another type.
      // The other builders cast the same way.
      var settings = (ICanBusConnectorSettings)connector.BusConnectorSettings;
      // An unset rate becomes 0 through GetValueOrDefault rather than being left out.
      request.Baudrate = settings.DefaultBaudRate.GetValueOrDefault();
      request.BaudrateFd = settings.DataPhaseBaudRate.GetValueOrDefault();
      // Any mode other than Classic counts as FD capable. For Classic, the flag keeps its default.
      if (settings.OperationMode != CanBusOperationMode.Classic)
      {
        request.IsFdSupported = true;
      }
      if (connector.ChannelReference != null)
      {
        var cluster = connector.ChannelReference.Value.Parent;
        request.ChannelName = connector.ChannelReference.Value.Name;
        request.ClusterId = cluster.Id.ToString();
        // Add returns false for a cluster that any of the four builders has already seen. A
        // cluster reached by several connectors is therefore listed once, in the list of the
        // protocol that reached it first.
        if( clusters.Add( cluster ) )
        {
          // MaxHandleId++ stores the current counter and then increments it. With MaxHandleId at
          // 3, this cluster gets 3, the next new cluster gets 4, and the counter ends at 5.
          busConfiguration.CanClusters.Add( new BusConfiguration.Types.BusCluster
          {
            Name = cluster.Name,
            UniqueId = cluster.Id.ToString(),
            HandleId = busConfiguration.MaxHandleId++
          } );
        }
      }
      else
      {
        // A connector without a channel reference goes to the default channel with an empty
        // cluster id, and no cluster entry is created for it.
        request.ChannelName = DefaultChannelName;
        request.ClusterId = string.Empty;
      }
      busConfiguration.CanRequests.Add(request);
    }

    private void CreateAndSetupEthConnector( IBusConnector connector )
    {
      var request = new BusConfiguration.Types.EthAccessRequest
      {
        Name = connector.Name,
        UniqueId = connector.Id.ToString(),
        ApplicationId = connector.Parent.Id.ToString(),
        HandleId = (int)connector.HandleId
      };
      var settings = (IEthBusConnectorSettings)connector.BusConnectorSettings;
      request.Baudrate = settings.DefaultBaudRate.GetValueOrDefault();
      // The MAC bytes are copied into an immutable ByteString, so later changes to the settings
      // array do not reach the message.
      request.MacAddress = ByteString.CopyFrom(settings.MacAddress);
      if (connector.ChannelReference != null)
      {
        var cluster = connector.ChannelReference.Value.Parent;
        request.ChannelName = connector.ChannelReference.Value.Name;
        request.ClusterId = cluster.Id.ToString();
        if( clusters.Add( cluster ) )
        {
          busConfiguration.EthClusters.Add( new BusConfiguration.Types.BusCluster
          {
            Name = cluster.Name,
            UniqueId = cluster.Id.ToString(),
            HandleId = busConfiguration.MaxHandleId++
          } );
        }
      }
      else
      {
        request.ChannelName = DefaultChannelName;
        request.ClusterId = string.Empty;
      }
      busConfiguration.EthRequests.Add(request);
    }

    /// <summary>
    /// Follows the CAN builder without the FD fields and writes into the FlexRay lists.
    /// </summary>
    private void CreateAndSetupFrConnector( IBusConnector connector )
    {
      var request = new BusConfiguration.Types.BusAccessRequest
      {
        Name = connector.Name,
        UniqueId = connector.Id.ToString(),
        ApplicationId = connector.Parent.Id.ToString(),
        HandleId = (int)connector.HandleId
      };
      var settings = (IIdealizedBusConnectorSettings)connector.BusConnectorSettings;
      request.Baudrate = settings.DefaultBaudRate.GetValueOrDefault();
      if (connector.ChannelReference != null)
      {
        var cluster = connector.ChannelReference.Value.Parent;
        request.ChannelName = connector.ChannelReference.Value.Name;
        request.ClusterId = cluster.Id.ToString();
        if (clusters.Add(cluster))
        {
          busConfiguration.FrClusters.Add(new BusConfiguration.Types.BusCluster
          {
            Name = cluster.Name,
            UniqueId = cluster.Id.ToString(),
            HandleId = busConfiguration.MaxHandleId++
          });
        }
      }
      else
      {
        request.ChannelName = DefaultChannelName;
        request.ClusterId = string.Empty;
      }
      busConfiguration.FrRequests.Add(request);
    }

    private void CreateAndSetupLinConnector( IBusConnector connector )
    {
      var request = new BusConfiguration.Types.BusAccessRequest
      {
        Name = connector.Name,
        UniqueId = connector.Id.ToString(),
        ApplicationId = connector.Parent.Id.ToString(),
        HandleId = (int)connector.HandleId
      };
      var settings = (ILinBusConnectorSettings)connector.BusConnectorSettings;
      request.Baudrate = settings.DefaultBaudRate.GetValueOrDefault();
      if (connector.ChannelReference != null)
      {
        var cluster = connector.ChannelReference.Value.Parent;
        request.ChannelName = connector.ChannelReference.Value.Name;
        request.ClusterId = cluster.Id.ToString();
        if (clusters.Add(cluster))
        {
          busConfiguration.LinClusters.Add(new BusConfiguration.Types.BusCluster
          {
            Name = cluster.Name,
            UniqueId = cluster.Id.ToString(),
            HandleId = busConfiguration.MaxHandleId++
          });
        }
      }
      else
      {
        request.ChannelName = DefaultChannelName;
        request.ClusterId = string.Empty;
      }
      busConfiguration.LinRequests.Add( request );
    }

    public static BusConfiguration CreateModel( IExecutableApplication application )
    {
      var creator = new BusCommunicationModel();
      // Union drops objects that appear among both the processes and the target machines, so their
      // connectors are not added twice. The cast gives both sequences one element type.
      foreach( var busObject in application.ApplicationProcesses
        .Union( (IEnumerable<IBusConnectedObject>)application.TargetMachines ) )
      {
        foreach( var connector in busObject.BusConnectors )
        {
          switch (connector.Protocol)
          {
            case BusProtocol.Can:
              creator.CreateAndSetupCanConnector(connector);
              break;
            case BusProtocol.Lin:
              creator.CreateAndSetupLinConnector(connector);
              break;
            case BusProtocol.FlexRay:
              creator.CreateAndSetupFrConnector(connector);
              break;
            case BusProtocol.Ethernet:
              creator.CreateAndSetupEthConnector(connector);
              break;
            // An unknown protocol aborts the whole build, and the partly filled configuration is
            // discarded along with the builder.
            default:
              throw new ArgumentOutOfRangeException();
          }          
        }
      }
      return creator.busConfiguration;
    }
  }
}
