/*
 * Walks a directory tree depth-first and embeds one JPEG cover image into each writable MP3 file
 * that has an ID3 v2.3 tag, either on the calling thread or on a BackgroundWorker. GetDirs yields
 * one DirNode per directory, carrying the scaled image from the first matching art file there or,
 * failing that, the one its parent used. UpdateCovers passes each MP3 in that directory, with the
 * node's stream, to WriteMp3Cover, which updates the counters, and LogAction reports each outcome
 * through ActionLogged. Mode, RootName and MaxPicSize are stored on the instance by the public
 * entry points and read by these private steps during the run.
 */
using Id3;
using Id3.Frames;
using Mp3LibraryViewed;
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace Mp3Library
{
  /// <summary>Domain model of the Mp3Library UpdateCovers application.
  /// (This class integrates modelbase into the model.)</summary>
  public sealed class Mp3LibraryModel : Mp3LibraryModelbase, IDisposable
  {
    #region constructor/destructor

    /// <summary>Initialize a new instance of the Mp3LibraryModel class.</summary>
    public Mp3LibraryModel()
    {
      // The base constructor has already set PicQuality to 95, so this single quality parameter
      // holds that value for every downscaled image saved in GetDirs.
      encParms = new EncoderParameters(1);
      encParms.Param[0] = new EncoderParameter(Encoder.Quality,
        this.PicQuality);
      // DoWork runs the parameterless UpdateCovers on a worker thread, and RunWorkerCompleted then
      // calls WorkComplete, which reports cancellation, any exception and the totals.
      crawler = new BackgroundWorker();
      crawler.WorkerSupportsCancellation = true;
      crawler.DoWork += new DoWorkEventHandler(this.Job);
      crawler.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
        this.WorkComplete);
    }

    /// <summary>Cleans up unmanaged resources.</summary>
    public void Dispose()
    {
      crawler.Dispose();
      encParms.Dispose();
      GC.SuppressFinalize(this);
    }

    #endregion

    /// <summary>Determine if the class is verbose in logging updates.</summary>
    public new bool IsVerbose
    {
      get { return isVerbose; }
      set
      {
        // Hides the base read-only property so that setting it also raises IsVerboseChanged.
        isVerbose = value;
        OnIsVerboseChanged();
      }
    }

    /// <summary>
    /// Splits on Path.PathSeparator, drops empty pieces and trims each name, then appends to the
    /// existing list without removing duplicates; for example "cover.jpg; art.png" on Windows adds
    /// "cover.jpg" and "art.png" after the defaults.
    /// </summary>
    public void AddArtFileNames(string separatedFileNames)
    {
      var names = separatedFileNames.Split(new char[]
      {
        Path.PathSeparator
      }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var item in names)
      {
        artFileNames.Add(item.Trim());
      }
    }

    public void ClearArtFileNames()
    {
      artFileNames.Clear();
    }

    public void ShowHelp()
    {
      foreach (var item in helpText)
      {
        OnActionLogged(item, Strength.Sticky);
      }
    }

    private void Job(object sender, DoWorkEventArgs args)
    {
      UpdateCovers();
    }

    /// <summary>Request the process be canceled.</summary>
    public void Cancel()
    {
      // The flag is what stops the work: UpdateCovers checks it before each MP3 file and returns,
      // so a cancel takes effect at the next file.
      cancelPending = true;
      crawler.CancelAsync();
    }

    private void WorkComplete(object sender, RunWorkerCompletedEventArgs args)
    {
      // Runs however the job ends; an exception thrown by the job, such as the missing-root error
      // from GetDirs, arrives here as args.Error rather than reaching the caller.
      if (this.cancelPending)
      {
        OnActionLogged("Operation cancelled", Strength.Sticky);
      }
      if (args.Error != null)
      {
        OnActionLogged("ERROR: " + args.Error.Message, Strength.Sticky);
      }
      OnActionLogged(GetTotals(), Strength.Sticky);
      OnRunningChanged(false);
    }

    /// <summary>Update MP3 files with album art asynchronously.</summary>
    /// <param name="mode">Indicate special update modes.</param>
    /// <param name="directoryName">Specify the path to the MP3 file root
    /// directory.</param>
    /// <param name="maxPicSize">Specify the maximum size (both the height
    /// and width) of the album art that will be inserted.</param>
    public void UpdateCoversAsync(UpdateMode mode, string directoryName,
      int maxPicSize)
    {
      this.Mode = mode;
      this.RootName = directoryName;
      this.MaxPicSize = maxPicSize;
      // The settings are stored first, so an out-of-range MaxPicSize throws here before any
      // prompt; a what-if run needs no confirmation because it writes nothing.
      if ((mode & UpdateMode.WhatIf) == 0 && !View.Question(
        "Really update MP3 files with artwork?", "UPDATE WARNING"))
      {
        OnActionLogged("Operation cancelled.", Strength.Normal);
        return;
      }
      OnRunningChanged(true);
      crawler.RunWorkerAsync();
    }

    /// <summary>Update MP3 files with album art.</summary>
    /// <param name="mode">Indicate special update modes.</param>
    /// <param name="directoryName">Specify the path to the MP3 file root
    /// directory.</param>
    /// <param name="maxPicSize">Specify the maximum size (both the height
    /// and width) of the album art that will be inserted.</param>
    public void UpdateCovers(UpdateMode mode, string directoryName, int maxPicSize)
    {
      this.Mode = mode;
      this.RootName = directoryName;
      this.MaxPicSize = maxPicSize;
      // Runs on the caller's thread, so exceptions from the walk reach the caller and no
      // RunningChanged events are raised.
      UpdateCovers();
    }

    private bool cancelPending = false;
    private BackgroundWorker crawler;
    private EncoderParameters encParms;

    private void UpdateCovers()
    {
      // Counters and the cancel flag are reset on each run so that GetTotals describes only this
      // run.
      this.CountSkips = 0;
      this.CountAdds = 0;
      this.CountReplaces = 0;
      this.CountErrors = 0;
      cancelPending = false;
      foreach (DirNode node in GetDirs(MaxPicSize, GetEncoder(ImageFormat.Jpeg),
        encParms))
      {
        // A directory whose art file failed to load counts as one error, not one per MP3, and its
        // files are left untouched.
        if (node.errorMessage != null)
        {
          ++this.CountErrors;
          LogException((Mode & UpdateMode.WhatIf) != 0, node.folderFileName,
            node.errorMessage);
          continue;
        }
        DirectoryInfo dir = new DirectoryInfo(node.Current);
        var fileInfos = dir.GetFiles("*.mp3");
        // With no art file here or in any ancestor up to the root, the directory's MP3 files are
        // neither changed nor counted.
        if (node.picStream == null) continue;
        foreach (FileInfo info in fileInfos)
        {
          if (cancelPending) return;
          FileAction action;
          if (info.IsReadOnly)
          {
            ++this.CountSkips;
            action = FileAction.IgnoredReadonly;
          }
          else
          {
            action = WriteMp3Cover(Mode, info.FullName, node.picStream);
          }
          LogAction(action, (Mode & UpdateMode.WhatIf) != 0, info.FullName,
            node.folderFileName);
        }
      }
    }

    private FileAction WriteMp3Cover(UpdateMode mode, string fileName,
      MemoryStream picStream)
    {
      FileAction action = default(FileAction);
      // In what-if mode the file is opened read-only and the tag changes only in memory, yet the
      // add and replace counters still move, so the totals preview a real run.
      Mp3Permissions permissions = (mode & UpdateMode.WhatIf) != 0 ?
        Mp3Permissions.Read : Mp3Permissions.ReadWrite;
      using (Mp3File mp3 = new Mp3File(fileName, permissions))
      {
        Id3Tag tags;
        try
        {
          tags = mp3.GetTag(Id3TagFamily.Version2X);
        }
        catch (Exception)
        {
          ++this.CountSkips;
          return FileAction.IgnoredCantOpen;
        }
        // Only tags that report version 2.3 are handled; anything else, including a missing tag,
        // is counted as a skip.
        if (tags == null || tags.MajorVersion != 2 || tags.MinorVersion != 3)
        {
          ++this.CountSkips;
          return FileAction.IgnoredNo23Tag;
        }
        // A tag with any of these text frames in Unicode encoding is treated like a non-2.3 tag,
        // in line with the v2.3/8859-1 limitation in the help text.
        if (tags.Album != null && tags.Album.EncodingType == Id3TextEncoding.Unicode ||
          tags.Artists != null && tags.Artists.EncodingType == Id3TextEncoding.Unicode ||
          tags.Band != null && tags.Band.EncodingType == Id3TextEncoding.Unicode ||
          tags.BeatsPerMinute != null && tags.BeatsPerMinute.EncodingType == Id3TextEncoding.Unicode ||
          tags.Conductor != null && tags.Conductor.EncodingType == Id3TextEncoding.Unicode ||
          tags.Genre != null && tags.Genre.EncodingType == Id3TextEncoding.Unicode ||
          tags.Publisher != null && tags.Publisher.EncodingType == Id3TextEncoding.Unicode ||
          tags.Track != null && tags.Track.EncodingType == Id3TextEncoding.Unicode ||
          tags.Year != null && tags.Year.EncodingType == Id3TextEncoding.Unicode)
        {
          ++this.CountSkips;
          return FileAction.IgnoredNo23Tag;
        }
        if (tags.Pictures.Count == 0)
        {
          action |= FileAction.Added;
          ++this.CountAdds;
        }
        else
        {
          // Without ReplaceExisting, a file that already has any picture returns action 0, which
          // LogAction reports as skipped with an existing cover.
          if ((mode & UpdateMode.ReplaceExisting) == 0)
          {
            ++this.CountSkips;
            return action;
          }
          // All existing pictures are removed, so the new frame becomes the only one.
          tags.Pictures.Clear();
          action |= FileAction.Replaced;
          ++this.CountReplaces;
        }
        PictureFrame picFrame = new PictureFrame();
        picFrame.LoadImage(picStream);
        tags.Pictures.Add(picFrame);
        if ((mode & UpdateMode.WhatIf) == 0)
          mp3.WriteTag(tags, WriteConflictAction.Replace);
      }
      return action;
    }

    private string GetArtFileName(DirNode node)
    {
      foreach (var item in artFileNames)
      {
        // Names are tried in list order and the first that exists wins, so with the defaults
        // folder.jpg takes precedence over Front.jpg.
        string artFullName = node.Dirs[node.Index] +
          Path.DirectorySeparatorChar + item;
        if (File.Exists(artFullName))
          return artFullName;
      }
      return null;
    }

    /// <summary>
    /// Iterative pre-order walk: each DirNode holds one set of sibling paths and an Index into it,
    /// and the stack holds the ancestors, whose Index points at the current parent. Because the
    /// method is lazy, each node is yielded before its children are listed, and the same node
    /// object is mutated as Index moves on, so a caller must finish with a node before requesting
    /// the next one.
    /// </summary>
    private IEnumerable<DirNode> GetDirs(int scale, ImageCodecInfo codec,
      EncoderParameters parms)
    {
      Stack<DirNode> stack = new Stack<DirNode>();
      if (!Directory.Exists(RootName))
        throw new InvalidOperationException("No such directory");
      DirNode thisNode = new DirNode(RootName);
      do
      {
        // Cleared because the node object is reused for each sibling.
        thisNode.errorMessage = null;
        thisNode.picStream = null;
        thisNode.folderFileName = GetArtFileName(thisNode);
        if (thisNode.folderFileName == null)
        {
          // The stack top is the parent, whose fields still describe the parent directory, so a
          // folder without art inherits the parent's file name and the same MemoryStream instance.
          if (stack.Count > 0)
          {
            thisNode.folderFileName = stack.Peek().folderFileName;
            thisNode.picStream = stack.Peek().picStream;
          }
        }
        else
        {
          try
          {
            using (Image image = Image.FromFile(thisNode.folderFileName))
            {
              // Images that fit within scale in both dimensions are re-encoded as JPEG without the
              // quality parameter.
              if (image.Width <= scale && image.Height <= scale)
              {
                thisNode.picStream = new MemoryStream();
                image.Save(thisNode.picStream, ImageFormat.Jpeg);
              }
              else
              {
                int xSize, ySize;
                // The longer side becomes scale and the other keeps the aspect ratio, rounded:
                // 400x300 at scale 200 gives 200x150, and 300x600 gives 100x200.
                if (image.Width <= image.Height)
                {
                  xSize = (int)(scale * ((float)image.Width / image.Height) +
                    0.5);
                  ySize = scale;
                }
                else
                {
                  xSize = scale;
                  ySize = (int)(scale * ((float)image.Height / image.Width) +
                    0.5);
                }
                using (Image jpeg = new Bitmap(image, new Size(xSize, ySize)))
                {
                  thisNode.picStream = new MemoryStream();
                  jpeg.Save(thisNode.picStream, codec, parms);
                }
              }
            }
          }
          catch (Exception e)
          {
            thisNode.errorMessage = e.Message;
          }
        }
        yield return thisNode;
        string[] childNames = Directory.GetDirectories(
          thisNode.Dirs[thisNode.Index]);
        if (childNames.Length > 0)
        {
          stack.Push(thisNode);
          thisNode = new DirNode(childNames);
        }
        else
        {
          // With no children the walk advances to the next sibling; when the siblings run out it
          // pops to the parent, and the same condition advances the parent's Index, repeating up
          // the tree. After the last leaf, the pop returns the root node, its Index becomes 1 of
          // 1, the stack is empty and the do-while ends.
          while (++thisNode.Index >= thisNode.Dirs.Length &&
            stack.Count > 0)
          {
            thisNode = stack.Pop();
          }
        }
      }
      while (thisNode.Index < thisNode.Dirs.Length);
      yield break;
    }

    private void LogAction(FileAction action, bool isWhatif, string mp3FileName,
      string artFullName)
    {
      Strength strength = Strength.Normal;
      var text = isWhatif ? "[What-if] " : "";
      // Flags are tested in this order and one message is produced; action 0 means a file kept
      // because it already had a cover.
      if ((action & FileAction.IgnoredReadonly) != 0)
      {
        text += "Ignored read-only file: " + mp3FileName;
      }
      else if ((action & FileAction.IgnoredNo23Tag) != 0)
      {
        text += "Ignored file missing v2.3/8859-1 tag: " + mp3FileName;
        strength = Strength.Sticky;
      }
      else if ((action & FileAction.IgnoredCantOpen) != 0)
      {
        text += "Ignored unreadable file: " + mp3FileName;
        strength = Strength.Sticky;
      }
      else if ((action & (FileAction.Added | FileAction.Replaced)) == 0)
      {
        text += "Skipped file with existing cover: " + mp3FileName;
      }
      else
      {
        text += ((action & FileAction.Replaced) != 0 ? "Replaced" : "Added") +
          " cover";
        text += ": " + mp3FileName;
        text += " with " + artFullName;
      }
      OnActionLogged(text, strength);
    }

    private void LogException(bool isWhatif, string artFullName,
      string errorMessage)
    {
      OnActionLogged((isWhatif ? "*What-if* " : "") + "** ERROR: " +
        errorMessage + " ** " + artFullName, Strength.Sticky);
    }

    /// <summary>
    /// Returns the first codec whose FormatID matches the format's Guid, or null when none does.
    /// </summary>
    private static ImageCodecInfo GetEncoder(ImageFormat format)
    {
      ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
      foreach (ImageCodecInfo codec in codecs)
      {
        if (codec.FormatID == format.Guid)
        {
          return codec;
        }
      }
      return null;
    }
  }
}
