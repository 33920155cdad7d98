// Stand-in for the simulation platform's file system access: a directory on disk.
using System.IO;

namespace torneTec.Veos.Libraries.VeosCore.FileSystem
{
  public interface IDirectoryAccess
  {
    string FullPath { get; }

    IDirectoryAccess CreateTemporaryDirectory( string name );
  }

  public class DirectoryAccess : IDirectoryAccess
  {
    public DirectoryAccess( string fullPath )
    {
      FullPath = Directory.CreateDirectory( fullPath ).FullName;
    }

    public string FullPath { get; }

    public IDirectoryAccess CreateTemporaryDirectory( string name )
    {
      return new DirectoryAccess( Path.Combine( FullPath, name ) );
    }
  }
}
