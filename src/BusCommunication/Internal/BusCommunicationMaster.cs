/*
 * Drives a native bus simulation module through P/Invoke, using a single shared instance. Create
 * loads a model file. ConnectBusEvent maps a process's clusters to per-handle trigger commands and
 * adds a listener to each one. Step advances the native model and hands each pending trigger
 * request to the registered callback as one of those commands. The commands dictionary is the
 * state these calls share, so Step can only resolve handle ids that ConnectBusEvent has already
 * registered. Executing a command fires the native cluster event, notifies the listeners, and then
 * triggers the model at the same time.
 */
using torneTec.Veos.Libraries.SimulationCore.Timers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.Veos.Components.BusCommunication.Internal
{
  internal sealed class BusCommunicationMaster : IBusCommunicationMaster
  {
    /// <summary>
    /// Holds the set of listeners for one cluster handle. The native cluster pointer and id come
    /// from the mapping call and stay fixed, while Step restamps ExecutionTime for each request.
    /// </summary>
    private class TriggerCommand : HashSet<IBusCommunicationCallbacks>, ITriggerCommand
    {
      private readonly IntPtr clusterPtr;
      private readonly int clusterId;

      public TriggerCommand( IntPtr clusterPtr, int clusterId)
      {
        this.clusterPtr = clusterPtr;
        this.clusterId = clusterId;
      }

      public SimulationTime ExecutionTime { get; set; }

      public void Execute()
      {
        InterOpAccessOnEventTrigger(ExecutionTime.TotalNanoSeconds, clusterPtr);
        // Every listener gets OnBusEventBegins before any listener gets OnBusEventEnds, because
        // the two loops run one after the other over the same set.
        foreach (var observer in this)
        {
          observer.OnBusEventBegins(ExecutionTime, clusterId);
        }
        foreach( var observer in this )
        {
          observer.OnBusEventEnds();
        }

        InterOpAccessOnModelTrigger(ExecutionTime.TotalNanoSeconds);
      }
    }
    
    private const string NativeModuleName = "DsVeosBusCommunication";
    private const int DefaultArraySize = 100;

    /// <summary>
    /// There is one instance for the process. Create reuses it and overwrites its path and callback
    /// on each call, and commands registered earlier stay in the dictionary.
    /// </summary>
    private static BusCommunicationMaster instance;

    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    private static extern void InterOpAccessConnect();
    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    private static extern void InterOpAccessDisconnect();
    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool InterOpAccessLoadModel( [In] byte[] filePath );
    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool InterOpAccessGetTriggerRequests( [In, Out] ref int arraySize,
      [Out] long [] timestampArray, [Out]int[] handleIdArray );
    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    private static extern void InterOpAccessReset();
    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    private static extern void InterOpAccessOnModelTrigger( long currentTime );
    [DllImport(NativeModuleName, CallingConvention = CallingConvention.Cdecl)]
    private static extern void InterOpAccessOnEventTrigger(long currentTime, IntPtr clusterPtr);
    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool InterOpAccessGetMapping( [In] byte[] processId,
      [In,Out] ref int arraySize, [Out] IntPtr[] handlePtrArray,
      [Out] int[] handleIdArray );

    public string ModelFilePath { get; private set; }

    public static IBusCommunicationMaster Create( string filePath, TriggerRequestCallbackDelegate callback )
    {
      if( instance == null )
      {
        instance = new BusCommunicationMaster();
      }
      instance.ModelFilePath = filePath;
      instance.requestCallback = callback;
      // The path is passed as UTF-8 bytes with a trailing NUL, so the native side gets a
      // terminated string from a plain byte array.
      InterOpAccessLoadModel( Encoding.UTF8.GetBytes( filePath + "\0"));
      return instance;
    }

    public void Connect()
    {
      InterOpAccessConnect();
    }

    public void Disconnect()
    {
      InterOpAccessDisconnect();
    }

    public void Reset()
    {
      InterOpAccessReset();
    }

    /// <summary>
    /// Triggers the model first, then drains the pending requests in batches of up to
    /// DefaultArraySize. The native call writes back how many entries it filled into size. While it
    /// returns true, the loop fetches again with fresh arrays.
    /// </summary>
    public void Step( SimulationTime currentTime )
    {
      InterOpAccessOnModelTrigger( currentTime.TotalNanoSeconds );
      bool arrayOverflow;
      do
      {
        int size = DefaultArraySize;
        long[] timestampArray = new long[DefaultArraySize];
        int[] handleIdArray = new int[DefaultArraySize];
        arrayOverflow = InterOpAccessGetTriggerRequests( ref size, timestampArray, handleIdArray );
        for (int i = 0; i < size; i++)
        {
          // A handle id that ConnectBusEvent never registered makes the dictionary indexer throw
          // KeyNotFoundException. The command object is shared per handle, so a callback that
          // keeps it sees ExecutionTime change when the same handle is requested again.
          var command = commands[handleIdArray[i]];
          command.ExecutionTime = SimulationTime.FromNanoseconds( timestampArray[i] );
          requestCallback( command );
        }
      } while( arrayOverflow );
    }

    /// <summary>
    /// Asks the native module for the clusters of processId. If the first call fails and reports a
    /// size above DefaultArraySize, both arrays are grown to that size and the call is repeated
    /// once. A second failure returns without registering anything.
    /// </summary>
    public void ConnectBusEvent( IBusCommunicationCallbacks callbackProvider, string processId )
    {
      var pointerArray = new IntPtr[DefaultArraySize];
      var idArray = new int[DefaultArraySize];
      int size = DefaultArraySize;
      if( !InterOpAccessGetMapping( Encoding.UTF8.GetBytes( processId + "\0" ), ref size, pointerArray,
        idArray ) )
      {
        if (size > DefaultArraySize)
        {
          Array.Resize( ref pointerArray, size );
          Array.Resize( ref idArray, size );
          if( !InterOpAccessGetMapping( Encoding.UTF8.GetBytes( processId + "\0" ), ref size, pointerArray,
            idArray ) )
          {
            return;
          }
        }
      }

      for( int i = 0; i < size; i++ )
      {
        var id = idArray[i];
        TriggerCommand command;
        // Each id gets its command only once, so later calls for other providers or processes just
        // add listeners. Because the command is a HashSet, a provider that is already present is
        // not added twice.
        if( !commands.TryGetValue( id, out command ) )
        {
          command = new TriggerCommand( pointerArray[i], id );
          commands.Add(id, command);
        }
        command.Add(callbackProvider);
      }
    }

    public void DisconnectBusEvent( IBusCommunicationCallbacks callbackProvider )
    {
      // Removes only the given listener; the commands stay, so a request for a cluster without
      // listeners still runs its native event.
      foreach( var command in commands.Values )
      {
        command.Remove( callbackProvider );
      }
    }

    /// <summary>
    /// Keyed by the native handle id. The shown code removes listeners from these commands but
    /// never removes the entries themselves.
    /// </summary>
    private readonly Dictionary<long, TriggerCommand> commands = new Dictionary<long, TriggerCommand>();
    private TriggerRequestCallbackDelegate requestCallback;
  }
}
