using System;
namespace Mp3LibraryViewed
{
  /// <summary>Delegate type for the event that some action was logged.</summary>
  /// <param name="message">The message describing the action.</param>
  /// <param name="strength">The relative strength of the message.</param>
  public delegate void ActionLoggedEventHandler(string message, Strength strength);
}
