using System;
namespace Mp3LibraryViewed
{
  /// <summary>Delegate type for the event that the verbose indicator changes.</summary>
  public delegate void IsVerboseChangedEventHandler();
}
