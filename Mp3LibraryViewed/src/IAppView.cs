namespace Mp3LibraryViewed
{
  /// <summary>Provide generic view services.</summary>
  public interface IAppView
  {
    /// <summary>Ask the user a yes/no question.</summary>
    /// <param name="message">Specify the message to be displayed.</param>
    /// <param name="caption">Specify the title.</param>
    /// <returns>True if the user affirms the question.</returns>
    bool Question(string message, string caption);
  }
}
