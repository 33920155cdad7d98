// Stand-in for the simulation platform's data model: the members that the bus model reads, and a
// plain class for each to build an application from.
using System;
using System.Collections.Generic;

namespace torneTec.Veos.Libraries.DataModel
{
  public enum BusProtocol
  {
    Can,
    Lin,
    FlexRay,
    Ethernet
  }

  public enum CanBusOperationMode
  {
    Classic,
    Fd
  }

  public interface IExecutableApplication
  {
    IEnumerable<IBusConnectedObject> ApplicationProcesses { get; }
    IEnumerable<IBusConnectedObject> TargetMachines { get; }
  }

  public interface IBusConnectedObject
  {
    Guid Id { get; }
    IEnumerable<IBusConnector> BusConnectors { get; }
  }

  public interface IBusCluster
  {
    Guid Id { get; }
    string Name { get; }
  }

  /// <summary>
  /// The channel of a cluster that a connector is placed on.
  /// </summary>
  public struct BusChannelReference
  {
    public BusChannelReference( string name, IBusCluster parent )
    {
      Name = name;
      Parent = parent;
    }

    public string Name { get; }
    public IBusCluster Parent { get; }
  }

  public interface IBusConnector
  {
    Guid Id { get; }
    string Name { get; }
    IBusConnectedObject Parent { get; }
    uint HandleId { get; }
    BusProtocol Protocol { get; }
    IBusConnectorSettings BusConnectorSettings { get; }
    BusChannelReference? ChannelReference { get; }
  }

  public interface IBusConnectorSettings
  {
    uint? DefaultBaudRate { get; }
  }

  public interface ICanBusConnectorSettings : IBusConnectorSettings
  {
    uint? DataPhaseBaudRate { get; }
    CanBusOperationMode OperationMode { get; }
  }

  public interface IEthBusConnectorSettings : IBusConnectorSettings
  {
    byte[] MacAddress { get; }
  }

  public interface IIdealizedBusConnectorSettings : IBusConnectorSettings
  {
  }

  public interface ILinBusConnectorSettings : IBusConnectorSettings
  {
  }

  public class ExecutableApplication : IExecutableApplication
  {
    public IEnumerable<IBusConnectedObject> ApplicationProcesses { get; set; } = new IBusConnectedObject[0];
    public IEnumerable<IBusConnectedObject> TargetMachines { get; set; } = new IBusConnectedObject[0];
  }

  /// <summary>
  /// A process or target machine; it becomes the parent of the connectors it is given.
  /// </summary>
  public class BusConnectedObject : IBusConnectedObject
  {
    public BusConnectedObject( params BusConnector[] busConnectors )
    {
      foreach( var connector in busConnectors )
      {
        connector.Parent = this;
      }
      BusConnectors = busConnectors;
    }

    public Guid Id { get; set; } = Guid.NewGuid();
    public IEnumerable<IBusConnector> BusConnectors { get; }
  }

  public class BusCluster : IBusCluster
  {
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
  }

  /// <summary>
  /// A connector, placed on a channel of the given cluster, or on none without one.
  /// </summary>
  public class BusConnector : IBusConnector
  {
    public BusConnector( BusProtocol protocol, IBusConnectorSettings busConnectorSettings, IBusCluster cluster = null )
    {
      Name = $"{protocol} connector";
      Protocol = protocol;
      BusConnectorSettings = busConnectorSettings;
      if( cluster != null )
      {
        ChannelReference = new BusChannelReference( $"{cluster.Name} channel", cluster );
      }
    }

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; }
    public IBusConnectedObject Parent { get; set; }
    public uint HandleId { get; set; }
    public BusProtocol Protocol { get; set; }
    public IBusConnectorSettings BusConnectorSettings { get; set; }
    public BusChannelReference? ChannelReference { get; set; }
  }

  public class CanBusConnectorSettings : ICanBusConnectorSettings
  {
    public uint? DefaultBaudRate { get; set; }
    public uint? DataPhaseBaudRate { get; set; }
    public CanBusOperationMode OperationMode { get; set; }
  }

  public class EthBusConnectorSettings : IEthBusConnectorSettings
  {
    public uint? DefaultBaudRate { get; set; }
    public byte[] MacAddress { get; set; }
  }

  public class IdealizedBusConnectorSettings : IIdealizedBusConnectorSettings
  {
    public uint? DefaultBaudRate { get; set; }
  }

  public class LinBusConnectorSettings : ILinBusConnectorSettings
  {
    public uint? DefaultBaudRate { get; set; }
  }
}
