// The project's start: plays the host's part, running the bus communication component through its
// lifecycle and one master through a simulation step, and prints what happens at each step.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Veos.Components;
using torneTec.Veos.Libraries.DataModel;
using torneTec.Veos.Libraries.SimulationCore.Timers;

namespace torneTec.Veos.Example
{
  internal static class Program
  {
    /// <summary>
    /// Prints each callback with the process name it was made for, so the output shows which
    /// process's listener a bus event reached.
    /// </summary>
    private class Listener : IBusCommunicationCallbacks
    {
      private readonly string name;

      public Listener( string name )
      {
        this.name = name;
      }

      public void OnBusEventBegins( SimulationTime time, int clusterId )
      {
        Console.WriteLine( $"{name}: bus event on cluster {clusterId} begins at {time.TotalNanoSeconds} ns" );
      }

      public void OnBusEventEnds()
      {
        Console.WriteLine( $"{name}: bus event ends" );
      }
    }

    // Another bus participant, played by the native module's stand-in.
    [DllImport( "DsVeosBusCommunication", CallingConvention = CallingConvention.Cdecl )]
    [return: MarshalAs( UnmanagedType.I1 )]
    private static extern bool StandInRequestBusEvent( long time, int clusterHandleId );

    private static void Main()
    {
      // Added before Start, so trace output from startup on, which the tests show carries the
      // native module's log messages, is printed to the console.
      Trace.Listeners.Add( new ConsoleTraceListener() );
      var component = new BusCommunicationComponent();
      // The core services must be in the container before Start; without them Start throws
      // InvalidOperationException.
      component.Container.Add( new ApplicationCoreServices() );
      component.Start();
      var busCommunication = component.Container.GetProvidedComponentPart<IBusCommunication>();
      Console.WriteLine( "Component started" );

      var can = new BusCluster { Name = "CAN cluster" };
      var lin = new BusCluster { Name = "LIN cluster" };
      var flexRay = new BusCluster { Name = "FlexRay cluster" };
      var ethernet = new BusCluster { Name = "Ethernet cluster" };
      var first = new BusConnectedObject(
        new BusConnector( BusProtocol.Can, new CanBusConnectorSettings { DefaultBaudRate = 500000 }, can ),
        new BusConnector( BusProtocol.Lin, new LinBusConnectorSettings { DefaultBaudRate = 19200 }, lin ) );
      // Its first connector shares the CAN cluster with the first process, so that cluster is on
      // both processes.
      var second = new BusConnectedObject(
        new BusConnector( BusProtocol.Can, new CanBusConnectorSettings { OperationMode = CanBusOperationMode.Fd }, can ),
        new BusConnector( BusProtocol.FlexRay, new IdealizedBusConnectorSettings(), flexRay ),
        // Without a channel: placed on the default channel.
        new BusConnector( BusProtocol.Can, new CanBusConnectorSettings() ) );
      var targetMachine = new BusConnectedObject(
        new BusConnector( BusProtocol.Ethernet, new EthBusConnectorSettings { MacAddress = new byte[6] }, ethernet ) );
      var application = new ExecutableApplication
      {
        ApplicationProcesses = new[] { first, second },
        TargetMachines = new[] { targetMachine }
      };

      // The master passes commands to commands.Add instead of running them, so they are collected
      // here and executed below, as the host's scheduler would.
      var commands = new List<ITriggerCommand>();
      var master = busCommunication.CreateBusCommunicationMaster( application, commands.Add );
      Console.WriteLine( $"Master created from {master.ModelFilePath}" );
      // While the master is disconnected, Step hands out no commands; requests already queued stay
      // until a Step after Connect.
      master.Connect();
      // The process id must be the process Guid's ToString, the form the model's requests carry as
      // the application id.
      master.ConnectBusEvent( new Listener( "Process 1" ), first.Id.ToString() );
      master.ConnectBusEvent( new Listener( "Process 2" ), second.Id.ToString() );
      Console.WriteLine( "Connected, one listener per process" );

      // Handle ids in first-seen order: CAN 0, LIN 1, FlexRay 2.
      StandInRequestBusEvent( 3000, 0 );
      // Traced in time order: LIN at 1000, FlexRay at 2000, CAN at 3000, and each request becomes
      // one command at the step to 5000.
      StandInRequestBusEvent( 1000, 1 );
      StandInRequestBusEvent( 2000, 2 );
      master.Step( SimulationTime.FromNanoseconds( 5000 ) );
      Console.WriteLine( $"Step to 5000 ns handed {commands.Count} commands" );
      // Commands arrive in request order, here 3000, 1000, 2000, so they are sorted to run in time
      // order.
      foreach( var command in commands.OrderBy( command => command.ExecutionTime.TotalNanoSeconds ) )
      {
        Console.WriteLine( $"Executing the command at {command.ExecutionTime.TotalNanoSeconds} ns" );
        // Execute calls OnBusEventBegins with the time and the cluster handle, then
        // OnBusEventEnds, on the listeners connected for that cluster.
        command.Execute();
      }

      // Reset drops any requests still queued; after ShutDown the native module refuses further
      // requests.
      master.Reset();
      master.Disconnect();
      component.ShutDown();
      Console.WriteLine( "Reset, disconnected and shut down" );
    }
  }
}
