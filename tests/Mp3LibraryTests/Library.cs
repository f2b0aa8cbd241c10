using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using NUnit.Framework;

namespace Mp3LibraryTests {

    /// <summary>
    /// Makes music folders in a temp folder: MP3 files with ID3v2 tags, and art files.
    /// </summary>
    static class Library {
        public static string NewFolder() {
            string folder=Path.Combine(Path.GetTempPath(), "Mp3LibraryTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Three silent MPEG frames behind an ID3v2.minorVersion tag (none when 0) whose album
        /// frame is ISO-8859-1, or Unicode when asked.
        /// </summary>
        public static string Mp3(string folder, string name, byte minorVersion=3, bool unicode=false) {
            Directory.CreateDirectory(folder);
            var file=new MemoryStream();
            if (minorVersion!=0) {
                byte[] text=unicode ? Encoding.Unicode.GetBytes("\uFEFFAlbum") : Encoding.ASCII.GetBytes("Album");
                int size=10+1+text.Length;
                file.Write(new byte[] { (byte)'I', (byte)'D', (byte)'3', minorVersion, 0, 0, 0, 0, 0, (byte)size }, 0, 10);
                file.Write(new byte[] { (byte)'T', (byte)'A', (byte)'L', (byte)'B', 0, 0, 0, (byte)(size-10), 0, 0, (byte)(unicode ? 1 : 0) }, 0, 11);
                file.Write(text, 0, text.Length);
            }
            for (int i=0; i<3; i++) {
                file.Write(new byte[] { 0xFF, 0xFB, 0x90, 0x00 }, 0, 4);
                file.Write(new byte[413], 0, 413);
            }
            string path=Path.Combine(folder, name);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        public static string Art(string folder, string name, int width, int height) {
            Directory.CreateDirectory(folder);
            string path=Path.Combine(folder, name);
            using (var image=new Bitmap(width, height)) image.Save(path, ImageFormat.Jpeg);
            return path;
        }

        /// <summary>The sizes of the pictures in the MP3's ID3v2 tag, read with TagLib.</summary>
        public static Size[] Pictures(string mp3) {
            using (var file=TagLib.File.Create(mp3)) {
                var pictures=file.GetTag(TagLib.TagTypes.Id3v2).Pictures;
                return Array.ConvertAll(pictures, picture => {
                    Assert.AreEqual("image/jpeg", picture.MimeType);
                    using (var image=Image.FromStream(new MemoryStream(picture.Data.Data))) return image.Size;
                });
            }
        }
    }
}
