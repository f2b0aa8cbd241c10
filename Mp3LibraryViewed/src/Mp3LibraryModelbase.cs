/*
 * Holds the settings, counters and events shared with the derived model: the art file names
 * searched in each folder, the update mode, root and maximum picture size, the running totals, and
 * the events through which log lines, running state and verbosity reach the view. Derived code
 * sets counters and settings through protected setters and raises events through the On methods,
 * each of which does nothing when no handler is attached.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Mp3LibraryViewed
{
  public class Mp3LibraryModelbase
  {
    public IAppView View
    {
      get { return view; }
      set
      {
        // Once a view is set, any further assignment throws.
        if (view != null) throw new InvalidOperationException(
          "View already assigned");
        view = value;
      }
    }

    protected bool isVerbose = true;

    protected static readonly string[] helpText =
    {
      "This program updates MP3 files with cover art found in the nearest image",
      "file encountered in the MP3 file's hierarchy.  The hierarchy will not be",
      "searched any higher than the specified folder.  The cover art will be",
      "reduced to the specified size if it is larger.  If multiple image files are",
      "specified by separating them with semi-colons, the first enountered will",
      "be embedded.  Check the what-if box to see potential changes without",
      "making them.  Results will be shown in this window.",
      "",
      "Limitations:",
      "- Currently works only on MP3 files with v2.3/8859-1 tags.",
      "- Read-only files will not be modified.",
      "",
    };
    protected List<string> artFileNames;

    protected int maxPicSize = 200;

    /// <summary>
    /// Defaults are quality 95, no mode flags, and the art names folder.jpg then Front.jpg,
    /// searched in that order.
    /// </summary>
    protected Mp3LibraryModelbase()
    {
      this.PicQuality = 95L;
      Mode = UpdateMode.Default;
      artFileNames = new List<string>();
      artFileNames.Add("folder.jpg");
      artFileNames.Add("Front.jpg");
    }

    public string GetTotals()
    {
      // A what-if run with 3 adds and 2 skips gives "[What-if] ---- 3 added covers, 0 replaced
      // covers, 2 untouched files, 0 errors ----".
      return ((Mode & UpdateMode.WhatIf) == 0 ? "" : "[What-if] ") +
        "---- " + CountAdds + " added covers, " + CountReplaces +
        " replaced covers, " + CountSkips + " untouched files, " +
        CountErrors + " errors ----";
    }

    private IAppView view = null;
    public int CountSkips { get; protected set; }
    public int CountAdds { get; protected set; }
    public int CountReplaces { get; protected set; }
    public int CountErrors { get; protected set; }
    public bool IsVerbose { get { return isVerbose; } }

    public UpdateMode Mode { get; protected set; }

    public long PicQuality { get; private set; }

    public string RootName { get; protected set; }

    public string GetArtFileNames()
    {
      // Joins with the same separator that AddArtFileNames splits on, so the result can be cleared
      // and added back unchanged.
      return string.Join(Path.PathSeparator.ToString(), artFileNames);
    }

    public int MaxPicSize
    {
      get { return maxPicSize; }
      protected set
      {
        // Sizes below 20 pixels are rejected; the derived model stores this value before starting,
        // so an invalid size throws before any work begins.
        if (value < 20) throw new ArgumentException(
          "Value out of range", "MaxPicSize");
        maxPicSize = value;
      }
    }
    public event ActionLoggedEventHandler ActionLogged;

    public event RunningChangedEventHandler RunningChanged;

    public event IsVerboseChangedEventHandler IsVerboseChanged;
    public void OnActionLogged(string message, Strength strength)
    {
      if (ActionLogged != null) ActionLogged(message, strength);
    }

    public void OnRunningChanged(bool isRunning)
    {
      if (RunningChanged != null) RunningChanged(isRunning);
    }

    public void OnIsVerboseChanged()
    {
      if (IsVerboseChanged != null) IsVerboseChanged();
    }
  }
}
