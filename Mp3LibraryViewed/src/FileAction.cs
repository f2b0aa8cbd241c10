using System;

namespace Mp3LibraryViewed
{
  /// <summary>This enum is a helper for the Mp3LibraryModel class.</summary>
  [Flags]
  public enum FileAction
  {
    IgnoredReadonly = 0x01,
    IgnoredNo23Tag = 0x02,
    IgnoredCantOpen = 0x04,
    Added = 0x08,
    Replaced = 0x10,
  }
}
