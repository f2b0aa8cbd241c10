using System.IO;

namespace Mp3LibraryViewed
{
  /// <summary>Represent directory nodes in the file system.</summary>
  /// <remarks>This class is a helper class for the Mp3Library project's
  /// enumeration model.</remarks>
  class DirNode
  {
    internal string[] Dirs;
    /// <summary>
    /// Runs past Dirs.Length when the level is exhausted; Current then throws.
    /// </summary>
    internal int Index;
    internal string folderFileName;
    /// <summary>
    /// Null when no art applies; may be the same instance as an ancestor's.
    /// </summary>
    internal MemoryStream picStream;
    /// <summary>
    /// Set when the folder's image could not be read or resized.
    /// </summary>
    internal string errorMessage;

    /// <summary>Initialize a new instance of the DirNode class.</summary>
    /// <param name="root">Specify the path to the root directory node.</param>
    public DirNode(string root)
    {
      this.Dirs = new string[] { root }; 
    }

    /// <summary>Initialize a new instance of the DirNode class.</summary>
    /// <param name="dirs">Specify paths to the sibling directories to
    /// represent.</param>
    internal DirNode(string[] dirs)
    {
      this.Dirs = dirs;
    }

    /// <summary>Get the current numbered directory.</summary>
    public string Current { get { return Dirs[Index]; } }

    /// <summary>Helper to convert a relative child path to a full path.</summary>
    public string MakeName(string baseName)
    {
      return Dirs[Index] + Path.DirectorySeparatorChar + baseName;
    }
  }
}
