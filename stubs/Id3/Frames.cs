// Stands in for the frames of the ID3 tag library that Mp3LibraryModel uses, which NuGet does not
// serve; the frames are read and made through TagLibSharp.
using System.IO;
using TagLib;
using TagLib.Id3v2;

namespace Id3.Frames
{
  /// <summary>A text frame, known by its encoding.</summary>
  public class TextFrame
  {
    public Id3TextEncoding EncodingType { get; private set; }

    /// <summary>Returns the tag's frame of that id, or null when it has none.</summary>
    internal static TextFrame Get(TagLib.Id3v2.Tag tag, string id)
    {
      TextInformationFrame frame = TextInformationFrame.Get(tag, id, false);
      if (frame == null) return null;
      return new TextFrame
      {
        EncodingType = frame.TextEncoding == StringType.Latin1 ? Id3TextEncoding.Iso8859_1 :
          Id3TextEncoding.Unicode
      };
    }
  }

  /// <summary>An attached picture, written as the front cover.</summary>
  public class PictureFrame
  {
    internal IPicture Picture;

    /// <summary>Takes the whole image in the stream from its start, wherever its position.</summary>
    public void LoadImage(Stream stream)
    {
      MemoryStream data = new MemoryStream();
      stream.Position = 0;
      stream.CopyTo(data);
      Picture = new TagLib.Picture(new ByteVector(data.ToArray()))
      {
        Type = PictureType.FrontCover
      };
    }
  }
}
