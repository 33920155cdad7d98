namespace torneTec.Veos.Components
{
  /// <summary>
  /// Hands a trigger command to the host's scheduler.
  /// </summary>
  public delegate void TriggerRequestCallbackDelegate( ITriggerCommand command );
}
