/*
 * Hosts the bus communication part and manages the native module's lifetime. It requires
 * IApplicationCoreServices when connecting. Once startup completes, it initializes the native
 * module with a logging callback and creates a temporary bus directory. At shutdown it
 * deinitializes the module. The part reads the static BusDirectory, so masters can only be created
 * after startup has completed.
 */
using torneTec.Veos.Components.BusCommunication.Internal;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using torneTec.Veos.Libraries.VeosCore.FileSystem;
using System.Runtime.InteropServices;

namespace torneTec.Veos.Components
{
  [MultiPortProvider(typeof(IBusCommunication))]
  [MultiPortConsumer(typeof(IApplicationCoreServices))]
  public class BusCommunicationComponent : ComponentBase
  {
    private const string NativeModuleName = "DsVeosBusCommunication";

    private delegate void LoggerDelegate( [MarshalAs(UnmanagedType.LPStr)] string logMessage );

    // Held here, because the native module keeps calling the delegate for as long as it stays
    // initialized.
    private static readonly LoggerDelegate LoggerCallback = Logger;

    /// <summary>
    /// These are static so internal parts can reach the services and directory without a component
    /// reference. The lifecycle methods set them.
    /// </summary>
    internal static IApplicationCoreServices ApplicationCoreServices { get; private set; }
    internal static IDirectoryAccess BusDirectory { get; private set; }

    protected override void ConnectRequiredInternal()
    {
      ApplicationCoreServices = Container.GetProvidedComponentPart<IApplicationCoreServices>();
      if( ApplicationCoreServices == null )
        throw new System.InvalidOperationException("Could not get the component for the following required interface: IApplicationCoreServices.");
    }

    protected override void CreateParts()
    {
      CreateIncludedComponentPart<BusCommunicationPart>();
    }

    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    private static extern void InterOpAccessInitialize([MarshalAs( UnmanagedType.FunctionPtr )] LoggerDelegate logger);

    protected override void StartupCompletedImpl()
    {
      base.StartupCompletedImpl();
      InterOpAccessInitialize(LoggerCallback);
      BusDirectory = ApplicationCoreServices.ApplicationEnvironment.TemporaryDirectory.CreateTemporaryDirectory("BusCommunication");
    }

    [DllImport( NativeModuleName, CallingConvention = CallingConvention.Cdecl )]
    private static extern void InterOpAccessDeinitialize();

    protected override void StartShutDownImpl()
    {
      base.StartShutDownImpl();
      InterOpAccessDeinitialize();
    }

    /// <summary>
    /// Native log lines arrive as narrow C strings marshalled to string and are forwarded unchanged
    /// to the Trace listeners.
    /// </summary>
    private static void Logger( string logMessage )
    {
      System.Diagnostics.Trace.WriteLine( logMessage );
    }
  }
}
