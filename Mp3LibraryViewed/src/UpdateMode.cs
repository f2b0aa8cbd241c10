using System;
namespace Mp3LibraryViewed
{
  /// <summary>Indicate one or more arguments to be passed to the update
  /// service.  Flags can be OR'd for multiple settings.</summary>
  /// <remarks>Default indicates a no-argument call.</remarks>
  [Flags]
  public enum UpdateMode
  {
    Default = 0,
    WhatIf = 0x01,
    ReplaceExisting = 0x02,
  }
}
