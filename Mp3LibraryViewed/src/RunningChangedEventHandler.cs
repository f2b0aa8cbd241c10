namespace Mp3LibraryViewed
{
  /// <summary>The event delegate type for a change in the running flag.</summary>
  /// <param name="isRunning">Specify whether the background worker is busy.</param>
  public delegate void RunningChangedEventHandler(bool isRunning);
}
