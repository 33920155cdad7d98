// Stand-in for the simulation platform's simulation time.
namespace torneTec.Veos.Libraries.SimulationCore.Timers
{
  /// <summary>
  /// A point in simulation time, in nanoseconds.
  /// </summary>
  public struct SimulationTime
  {
    public long TotalNanoSeconds { get; private set; }

    public static SimulationTime FromNanoseconds( long nanoseconds )
    {
      return new SimulationTime { TotalNanoSeconds = nanoseconds };
    }
  }
}
