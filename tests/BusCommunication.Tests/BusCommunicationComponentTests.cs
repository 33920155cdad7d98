/*
 * Tests for the bus communication component, driven through its public interfaces and the native
 * module's StandInRequestBusEvent, which queues a bus event for a cluster handle id at a given
 * time. Each test starts the component with core services, creates a master for an application
 * built from processes, and steps it. The master hands its commands to the shared commands list
 * instead of running them, and the tests then execute them by hand. One test reads the written
 * model file back as a BusConfiguration and checks the handle ids and requests it holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Veos.Contracts.BusModel;
using torneTec.Veos.Libraries.DataModel;
using torneTec.Veos.Libraries.SimulationCore.Timers;
using Xunit;

// The native module and the master are one per process.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace torneTec.Veos.Components.Tests
{
  public class BusCommunicationComponentTests
  {
    /// <summary>
    /// Records each callback as a string, so a test can compare the whole sequence of calls with
    /// one assert.
    /// </summary>
    private class Listener : List<string>, IBusCommunicationCallbacks
    {
      public void OnBusEventBegins( SimulationTime time, int clusterId )
      {
        Add( $"begins {time.TotalNanoSeconds} on {clusterId}" );
      }

      public void OnBusEventEnds()
      {
        Add( "ends" );
      }
    }

    /// <summary>
    /// Returns true when the native module accepts the request; after the component shuts down it
    /// returns false.
    /// </summary>
    [DllImport( "DsVeosBusCommunication", CallingConvention = CallingConvention.Cdecl )]
    [return: MarshalAs( UnmanagedType.I1 )]
    private static extern bool StandInRequestBusEvent( long time, int clusterHandleId );

    /// <summary>
    /// xUnit creates a new instance of the class for each test, so these fields are fresh in every
    /// test, while the native module's state is shared across the process.
    /// </summary>
    private readonly BusCommunicationComponent component = new BusCommunicationComponent();
    private readonly List<ITriggerCommand> commands = new List<ITriggerCommand>();

    /// <summary>
    /// The core services must be in the container before component.Start, or Start throws
    /// InvalidOperationException.
    /// </summary>
    private IBusCommunication Start()
    {
      component.Container.Add( new ApplicationCoreServices() );
      component.Start();
      return component.Container.GetProvidedComponentPart<IBusCommunication>();
    }

    private static BusConnectedObject CanProcess( IBusCluster cluster )
    {
      return new BusConnectedObject( new BusConnector( BusProtocol.Can, new CanBusConnectorSettings(), cluster ) );
    }

    /// <summary>
    /// Builds an application with processes only and no target machines, and passes commands.Add as
    /// the callback, so every handed command lands in the commands list.
    /// </summary>
    private IBusCommunicationMaster CreateMaster( IBusCommunication busCommunication, params BusConnectedObject[] processes )
    {
      var application = new ExecutableApplication { ApplicationProcesses = processes };
      return busCommunication.CreateBusCommunicationMaster( application, commands.Add );
    }

    /// <summary>
    /// Reset comes before Connect so that requests still queued in the shared native module are
    /// dropped before this test's master starts handing them out.
    /// </summary>
    private IBusCommunicationMaster CreateConnectedMaster( params BusConnectedObject[] processes )
    {
      var master = CreateMaster( Start(), processes );
      master.Reset();
      master.Connect();
      return master;
    }

    /// <summary>
    /// Steps to 10000 ns, later than every request time these tests queue (at most 3000 ns).
    /// </summary>
    private static void Step( IBusCommunicationMaster master )
    {
      master.Step( SimulationTime.FromNanoseconds( 10000 ) );
    }

    [Fact]
    public void Lifecycle_NeedsCoreServices_ProvidesBusCommunication_AndDrivesTheNativeModule()
    {
      Assert.Throws<InvalidOperationException>( () => new BusCommunicationComponent().Start() );

      var busCommunication = Start();
      Assert.NotNull( busCommunication );
      var master = CreateMaster( busCommunication, CanProcess( new BusCluster() ) );
      // The model file lies in an existing directory named BusCommunication.
      var directory = Path.GetDirectoryName( master.ModelFilePath );
      Assert.Equal( "BusCommunication", Path.GetFileName( directory ) );
      Assert.True( Directory.Exists( directory ) );
      // The native module accepts requests once the component has started.
      Assert.True( StandInRequestBusEvent( 0, 0 ) );

      component.ShutDown();
      Assert.False( StandInRequestBusEvent( 0, 0 ) );
    }

    [Fact]
    public void CreateBusCommunicationMaster_WritesTheModelOfAllConnectors()
    {
      var can = new BusCluster { Name = "CAN" };
      var lin = new BusCluster { Name = "LIN" };
      var mac = new byte[] { 2, 0, 0, 0, 0, 1 };
      var first = new BusConnectedObject(
        new BusConnector( BusProtocol.Lin, new LinBusConnectorSettings { DefaultBaudRate = 19200 }, lin ),
        new BusConnector( BusProtocol.Can, new CanBusConnectorSettings { DefaultBaudRate = 500000 }, can ) );
      var second = new BusConnectedObject(
        new BusConnector( BusProtocol.Can,
          new CanBusConnectorSettings { DataPhaseBaudRate = 2000000, OperationMode = CanBusOperationMode.Fd }, can ),
        new BusConnector( BusProtocol.FlexRay, new IdealizedBusConnectorSettings(), new BusCluster() ),
        new BusConnector( BusProtocol.Can, new CanBusConnectorSettings() ) );
      var target = new BusConnectedObject(
        new BusConnector( BusProtocol.Ethernet, new EthBusConnectorSettings { MacAddress = mac }, new BusCluster() ) );
      var busCommunication = Start();
      var application = new ExecutableApplication
      {
        ApplicationProcesses = new[] { first, second },
        TargetMachines = new[] { target }
      };

      BusConfiguration model;
      using( var file = File.OpenRead( busCommunication.CreateBusCommunicationMaster( application, commands.Add ).ModelFilePath ) )
      {
        model = BusConfiguration.Parser.ParseFrom( file );
      }

      // Handle ids go to clusters in the order they are first seen, across processes and then
      // target machines: LIN 0 and CAN 1 from the first process, FlexRay 2 from the second,
      // Ethernet 3 from the target. The second CAN connector reuses handle 1, and the connector
      // without a cluster gets none.
      Assert.Equal( 4, model.MaxHandleId );
      Assert.Equal( ("LIN", 0), ( model.LinClusters.Single().Name, model.LinClusters.Single().HandleId ) );
      Assert.Equal( ("CAN", 1), ( model.CanClusters.Single().Name, model.CanClusters.Single().HandleId ) );
      Assert.Equal( 2, model.FrClusters.Single().HandleId );
      Assert.Equal( 3, model.EthClusters.Single().HandleId );
      // There is one CAN request for each CAN connector, in connector order, including the one
      // without a cluster.
      Assert.Equal( new[] { first.Id.ToString(), second.Id.ToString(), second.Id.ToString() },
        model.CanRequests.Select( request => request.ApplicationId ) );
      Assert.Equal( can.Id.ToString(), model.CanRequests[1].ClusterId );
      Assert.Equal( (500000u, false), ( model.CanRequests[0].Baudrate, model.CanRequests[0].IsFdSupported ) );
      var fd = model.CanRequests[1];
      // An unset DefaultBaudRate becomes 0, and the Fd operation mode sets IsFdSupported.
      Assert.Equal( (0u, 2000000u, true), ( fd.Baudrate, fd.BaudrateFd, fd.IsFdSupported ) );
      // A connector without a channel gets the channel name "Lookback Channel" and an empty
      // cluster id.
      Assert.Equal( ("Lookback Channel", ""), ( model.CanRequests[2].ChannelName, model.CanRequests[2].ClusterId ) );
      // The channel name is the cluster name plus " channel", as BusConnector builds it: "LIN"
      // gives "LIN channel".
      Assert.Equal( (19200u, "LIN channel"), ( model.LinRequests[0].Baudrate, model.LinRequests[0].ChannelName ) );
      Assert.Single( model.FrRequests );
      Assert.Equal( target.Id.ToString(), model.EthRequests.Single().ApplicationId );
      Assert.Equal( mac, model.EthRequests.Single().MacAddress.ToByteArray() );

      // A protocol outside the enum throws ArgumentOutOfRangeException, and settings of the wrong
      // type for the protocol throw InvalidCastException.
      var unsupported = new BusConnectedObject( new BusConnector( (BusProtocol)99, new CanBusConnectorSettings() ) );
      Assert.Throws<ArgumentOutOfRangeException>( () => CreateMaster( busCommunication, unsupported ) );
      var wrongSettings = new BusConnectedObject( new BusConnector( BusProtocol.Lin, new CanBusConnectorSettings() ) );
      Assert.Throws<InvalidCastException>( () => CreateMaster( busCommunication, wrongSettings ) );
    }

    [Fact]
    public void Master_HandsOutRequestsOnlyWhileConnected_AndResetDropsThem()
    {
      var process = CanProcess( new BusCluster() );
      var master = CreateConnectedMaster( process );
      master.ConnectBusEvent( new Listener(), process.Id.ToString() );
      // The single CAN cluster has handle 0, so this request belongs to the listener's process.
      StandInRequestBusEvent( 1000, 0 );

      master.Disconnect();
      Step( master );
      // While the master is disconnected, Step hands out nothing.
      Assert.Empty( commands );
      master.Connect();
      Step( master );
      // The request queued before Disconnect is still there after Connect and is handed out now.
      Assert.Single( commands );

      StandInRequestBusEvent( 2000, 0 );
      // Reset drops the request queued at 2000, so the next step adds no command and the count
      // stays at one.
      master.Reset();
      Step( master );
      Assert.Single( commands );
    }

    [Fact]
    public void Step_HandsOutCommandsWithTheirTimes_AndExecuteTellsTheClustersListener()
    {
      var process = new BusConnectedObject(
        new BusConnector( BusProtocol.Can, new CanBusConnectorSettings(), new BusCluster() ),
        new BusConnector( BusProtocol.Lin, new LinBusConnectorSettings(), new BusCluster() ) );
      var master = CreateConnectedMaster( process );
      var listener = new Listener();
      master.ConnectBusEvent( listener, process.Id.ToString() );
      StandInRequestBusEvent( 3000, 1 );
      StandInRequestBusEvent( 1000, 0 );

      Step( master );

      // Commands come out in request order, not time order: CAN is handle 0 and LIN is handle 1,
      // so the LIN request at 3000 comes before the CAN request at 1000.
      Assert.Equal( new long[] { 3000, 1000 }, commands.Select( command => command.ExecutionTime.TotalNanoSeconds ) );
      commands[0].Execute();
      // Execute passes the cluster's handle id, here 1, as clusterId, and calls the begin and end
      // callbacks in that order.
      Assert.Equal( new[] { "begins 3000 on 1", "ends" }, listener );
    }

    [Fact]
    public void Step_GoesPast100InBatches_AndThrowsForAClusterWithoutListener()
    {
      // The first process's 101 clusters get handles 0 to 100, and the second process's cluster
      // gets handle 101, for which no listener is connected.
      var process = new BusConnectedObject( Enumerable.Range( 0, 101 )
        .Select( index => new BusConnector( BusProtocol.Can, new CanBusConnectorSettings(), new BusCluster() ) ).ToArray() );
      var master = CreateConnectedMaster( process, CanProcess( new BusCluster() ) );
      master.ConnectBusEvent( new Listener(), process.Id.ToString() );
      for( int handle = 0; handle < 101; handle++ )
      {
        StandInRequestBusEvent( handle, handle );
      }

      Step( master );
      // Each handle's request uses its handle as the time, so this checks that all 101 are handed
      // out, past a batch of 100, in request order.
      Assert.Equal( Enumerable.Range( 0, 101 ),
        commands.Select( command => (int)command.ExecutionTime.TotalNanoSeconds ) );

      StandInRequestBusEvent( 0, 101 );
      // A request for a cluster whose process has no listener makes Step itself throw, before any
      // command is executed.
      Assert.Throws<KeyNotFoundException>( () => Step( master ) );
    }

    [Fact]
    public void DisconnectBusEvent_RemovesOnlyTheGivenListener()
    {
      var cluster = new BusCluster();
      var first = CanProcess( cluster );
      var second = CanProcess( cluster );
      var master = CreateConnectedMaster( first, second );
      var firstListener = new Listener();
      var secondListener = new Listener();
      master.ConnectBusEvent( firstListener, first.Id.ToString() );
      master.ConnectBusEvent( secondListener, second.Id.ToString() );

      // Both processes are on the one cluster with handle 0, so removing the first listener must
      // leave the second one connected.
      master.DisconnectBusEvent( firstListener );
      StandInRequestBusEvent( 1000, 0 );
      Step( master );
      commands.Single().Execute();

      Assert.Empty( firstListener );
      Assert.Equal( new[] { "begins 1000 on 0", "ends" }, secondListener );
    }

    [Fact]
    public void NativeModuleLogMessages_ReachTheTrace()
    {
      var log = new StringWriter();
      var traceListener = new TextWriterTraceListener( log );
      Trace.Listeners.Add( traceListener );
      try
      {
        var master = CreateConnectedMaster( new BusConnectedObject() );
        // A process without connectors gives a model with 0 clusters, and the native module's load
        // message reaches the trace.
        Assert.Contains( $"Bus model loaded with 0 clusters: {master.ModelFilePath}", log.ToString() );
      }
      finally
      {
        // Removed in finally so that later tests do not write trace output into this test's
        // writer, even when the assert fails.
        Trace.Listeners.Remove( traceListener );
      }
    }
  }
}
