namespace Mp3LibraryViewed
{
  /// <summary>Indicates the strength of a log message.</summary>
  public enum Strength
  {
    Normal,
    Sticky,
    Indent
  }
}
