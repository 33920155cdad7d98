// Stand-in for the simulation platform's application core services: only the temporary directory.
using System;
using System.IO;
using torneTec.Veos.Libraries.VeosCore.FileSystem;

namespace torneTec.Veos.Components
{
  public interface IApplicationCoreServices
  {
    IApplicationEnvironment ApplicationEnvironment { get; }
  }

  public interface IApplicationEnvironment
  {
    IDirectoryAccess TemporaryDirectory { get; }
  }

  /// <summary>
  /// Core services whose temporary directory is a new folder under the system's temp folder.
  /// </summary>
  public class ApplicationCoreServices : IApplicationCoreServices, IApplicationEnvironment
  {
    public IApplicationEnvironment ApplicationEnvironment => this;

    public IDirectoryAccess TemporaryDirectory { get; } =
      new DirectoryAccess( Path.Combine( Path.GetTempPath(), $"veos-{Guid.NewGuid():N}" ) );
  }
}
