using torneTec.Veos.Libraries.SimulationCore.Timers;

namespace torneTec.Veos.Components
{
  /// <summary>
  /// A command for the host's scheduler, executed at its execution time.
  /// </summary>
  public interface ITriggerCommand
  {
    SimulationTime ExecutionTime { get; }

    void Execute();
  }
}
