// Stands in for the ID3 tag library that Mp3LibraryModel uses, which NuGet does not serve. It holds
// only the members that the model calls and hands the tag reading and writing on to TagLibSharp.
using System;
using System.Collections.Generic;
using System.IO;
using Id3.Frames;
using TagLib;
using TagLib.Id3v2;

namespace Id3
{
  public enum Mp3Permissions { Read, ReadWrite }

  public enum Id3TagFamily { Version2X }

  public enum WriteConflictAction { Replace }

  public enum Id3TextEncoding { Iso8859_1, Unicode }

  /// <summary>
  /// An MP3 file, opened for reading or for reading and writing by GetTag, until disposed.
  /// </summary>
  public class Mp3File : IDisposable
  {
    private string fileName;
    private FileAccess access;
    private FileStream stream;
    private TagLib.File file;

    public Mp3File(string fileName, Mp3Permissions permissions)
    {
      this.fileName = fileName;
      access = permissions == Mp3Permissions.Read ? FileAccess.Read : FileAccess.ReadWrite;
    }

    /// <summary>
    /// Opens the file and returns its ID3v2 tag as it is on disk, or null when it has none; throws
    /// when the file can't be opened or read.
    /// </summary>
    public Id3Tag GetTag(Id3TagFamily family)
    {
      stream = new FileStream(fileName, FileMode.Open, access, FileShare.Read);
      file = TagLib.File.Create(new StreamAbstraction(stream), "taglib/mp3", ReadStyle.None);
      // TagLib makes empty tags in memory for a file without them.
      if ((file.TagTypesOnDisk & TagTypes.Id3v2) == 0) return null;
      return new Id3Tag((TagLib.Id3v2.Tag)file.GetTag(TagTypes.Id3v2));
    }

    /// <summary>Writes the tag's pictures in place of the file's; refused when opened to read.</summary>
    public void WriteTag(Id3Tag tag, WriteConflictAction conflictAction)
    {
      if (!stream.CanWrite) throw new InvalidOperationException("The file is open to read only");
      var id3 = (TagLib.Id3v2.Tag)file.GetTag(TagTypes.Id3v2);
      id3.RemoveFrames("APIC");
      foreach (PictureFrame picture in tag.Pictures)
      {
        id3.AddFrame(new AttachmentFrame(picture.Picture));
      }
      // No ID3v1 tag is added to a file that had none.
      file.RemoveTags(TagTypes.Id3v1 & ~file.TagTypesOnDisk);
      file.Save();
    }

    public void Dispose()
    {
      if (stream != null) stream.Dispose();
    }

    /// <summary>Lets TagLib read and write the one stream that this file holds open.</summary>
    private class StreamAbstraction : TagLib.File.IFileAbstraction
    {
      private FileStream stream;

      public StreamAbstraction(FileStream stream)
      {
        this.stream = stream;
      }

      public string Name { get { return stream.Name; } }
      public Stream ReadStream { get { return stream; } }
      public Stream WriteStream { get { return stream; } }
      public void CloseStream(Stream stream) { }
    }
  }

  /// <summary>An ID3v2 tag's version, text frame encodings and pictures.</summary>
  public class Id3Tag
  {
    internal Id3Tag(TagLib.Id3v2.Tag tag)
    {
      MinorVersion = tag.Version;
      Album = TextFrame.Get(tag, "TALB");
      Artists = TextFrame.Get(tag, "TPE1");
      Band = TextFrame.Get(tag, "TPE2");
      BeatsPerMinute = TextFrame.Get(tag, "TBPM");
      Conductor = TextFrame.Get(tag, "TPE3");
      Genre = TextFrame.Get(tag, "TCON");
      Publisher = TextFrame.Get(tag, "TPUB");
      Track = TextFrame.Get(tag, "TRCK");
      Year = TextFrame.Get(tag, "TYER");
      Pictures = new List<PictureFrame>();
      foreach (AttachmentFrame frame in tag.GetFrames<AttachmentFrame>("APIC"))
      {
        Pictures.Add(new PictureFrame { Picture = frame });
      }
    }

    public int MajorVersion { get { return 2; } }
    public int MinorVersion { get; private set; }
    public TextFrame Album { get; private set; }
    public TextFrame Artists { get; private set; }
    public TextFrame Band { get; private set; }
    public TextFrame BeatsPerMinute { get; private set; }
    public TextFrame Conductor { get; private set; }
    public TextFrame Genre { get; private set; }
    public TextFrame Publisher { get; private set; }
    public TextFrame Track { get; private set; }
    public TextFrame Year { get; private set; }
    public List<PictureFrame> Pictures { get; private set; }
  }
}
