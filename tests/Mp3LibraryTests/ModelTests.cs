/*
 * Runs Mp3LibraryModel's cover update over folder trees that Library builds in a temp folder, then
 * checks three things: the log lines, the totals line, and the pictures left in the MP3 files as
 * TagLib reads them back. Most tests go through Update, which runs one synchronous update and
 * collects every logged message followed by the totals. The asynchronous test instead wires a View
 * whose answer to the model's question decides whether the run starts, and it watches
 * RunningChanged to know when the run ends. Each test makes a fresh folder, so no run sees another
 * test's files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Mp3Library;
using Mp3LibraryViewed;
using NUnit.Framework;

namespace Mp3LibraryTests {

    public class ModelTests {
        /// <summary>
        /// Answers every question from the model with Answer, which is false until a test sets it,
        /// so the first asynchronous run is declined.
        /// </summary>
        private class View : IAppView {
            public bool Answer;
            public bool Question(string message, string caption) { return Answer; }
        }

        /// <summary>An update of the folder tree at size 200; the log ends with the totals.</summary>
        private static List<string> Update(UpdateMode mode, string root) {
            var log=new List<string>();
            using (var model=new Mp3LibraryModel()) {
                model.ActionLogged+=(message, strength) => log.Add(message);
                // At size 200, 400 by 300 art comes back as 200 by 150, both sides halved, while
                // 50 by 40 art is below the limit and keeps its size.
                model.UpdateCovers(mode, root, 200);
                // The totals are added after every logged message, so tests read them as the last
                // line.
                log.Add(model.GetTotals());
            }
            return log;
        }

        [Test]
        public void UpdateAddsTheShrunkArtOnceAndKeepsTheTag() {
            string root=Library.NewFolder();
            Library.Art(root, "folder.jpg", 400, 300);
            string mp3=Library.Mp3(root, "a.mp3");
            var log=Update(UpdateMode.Default, root);
            StringAssert.StartsWith("Added cover: "+mp3, log[0]);
            Assert.AreEqual("---- 1 added covers, 0 replaced covers, 0 untouched files, 0 errors ----", log[1]);
            Assert.AreEqual(new[] { new Size(200, 150) }, Library.Pictures(mp3));
            using (var file=TagLib.File.Create(mp3)) {
                Assert.AreEqual(TagLib.TagTypes.Id3v2, file.TagTypesOnDisk);
                Assert.AreEqual(3, ((TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2)).Version);
                Assert.AreEqual("Album", file.Tag.Album);
            }
            // A second run over the same file finds the cover that the first run added and skips
            // it, so art is added only once.
            StringAssert.StartsWith("Skipped file with existing cover: "+mp3, Update(UpdateMode.Default, root)[0]);
        }

        [Test]
        public void WhatIfLogsAndLeavesTheFile() {
            string root=Library.NewFolder();
            Library.Art(root, "folder.jpg", 400, 300);
            string mp3=Library.Mp3(root, "a.mp3");
            byte[] before=File.ReadAllBytes(mp3);
            StringAssert.StartsWith("[What-if] Added cover: "+mp3, Update(UpdateMode.WhatIf, root)[0]);
            // What-if logs the same line with a prefix, yet the file's bytes must stay exactly as
            // before.
            Assert.AreEqual(before, File.ReadAllBytes(mp3));
        }

        [Test]
        public void ReplaceExistingPutsTheNewArtInPlaceOfTheOld() {
            string root=Library.NewFolder();
            Library.Art(root, "folder.jpg", 400, 300);
            string mp3=Library.Mp3(root, "a.mp3");
            Update(UpdateMode.Default, root);
            // Turning the art to 300 by 400 makes the replacing picture 150 by 200, which tells it
            // apart from the first one.
            Library.Art(root, "folder.jpg", 300, 400);
            StringAssert.StartsWith("Replaced cover: "+mp3, Update(UpdateMode.ReplaceExisting, root)[0]);
            Assert.AreEqual(new[] { new Size(150, 200) }, Library.Pictures(mp3));
        }

        [Test]
        public void SubfoldersTakeTheNearestArtAndTheFirstListedName() {
            string root=Library.NewFolder();
            // Neither the none folder nor the root holds art, so x.mp3 gets no picture and is not
            // counted among the untouched files in the totals.
            string noArt=Library.Mp3(Path.Combine(root, "none"), "x.mp3");
            Library.Art(Path.Combine(root, "A"), "folder.jpg", 400, 300);
            // A holds both default names; the 200 by 150 result for y.mp3 shows that folder.jpg,
            // listed first, wins over Front.jpg.
            Library.Art(Path.Combine(root, "A"), "Front.jpg", 30, 30);
            // A/sub has no art of its own, so y.mp3 takes the art from A.
            string inherits=Library.Mp3(Path.Combine(root, "A", "sub"), "y.mp3");
            Library.Art(Path.Combine(root, "A", "B"), "Front.jpg", 50, 40);
            // A/B's own Front.jpg is nearer than A's art, and at 50 by 40 it is kept at its size.
            string own=Library.Mp3(Path.Combine(root, "A", "B"), "z.mp3");
            var log=Update(UpdateMode.Default, root);
            Assert.AreEqual("---- 2 added covers, 0 replaced covers, 0 untouched files, 0 errors ----", log[log.Count-1]);
            Assert.AreEqual(new[] { new Size(200, 150) }, Library.Pictures(inherits));
            Assert.AreEqual(new[] { new Size(50, 40) }, Library.Pictures(own));
            Assert.AreEqual(0, Library.Pictures(noArt).Length);
        }

        [Test]
        public void FilesThatCantTakeArtAreCountedUntouched() {
            string root=Library.NewFolder();
            Library.Art(root, "folder.jpg", 100, 100);
            // Five files are made, one for each reason an MP3 is left alone: read-only, no tag, an
            // ID3v2.4 tag, a Unicode album frame, and one held locked below.
            new FileInfo(Library.Mp3(root, "readonly.mp3")).IsReadOnly=true;
            Library.Mp3(root, "notag.mp3", 0);
            Library.Mp3(root, "v24.mp3", 4);
            Library.Mp3(root, "unicode.mp3", 3, true);
            List<string> log;
            // FileShare.None keeps the model from opening locked.mp3 for the whole run, because
            // the stream closes only after Update returns.
            using (File.Open(Library.Mp3(root, "locked.mp3"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) log=Update(UpdateMode.Default, root);
            // The five ignore lines come first, so the totals are log[5].
            Assert.AreEqual("---- 0 added covers, 0 replaced covers, 5 untouched files, 0 errors ----", log[5]);
            Assert.AreEqual(1, log.FindAll(line => line.StartsWith("Ignored read-only file: ")).Count);
            Assert.AreEqual(3, log.FindAll(line => line.StartsWith("Ignored file missing v2.3/8859-1 tag: ")).Count);
            Assert.AreEqual(1, log.FindAll(line => line.StartsWith("Ignored unreadable file: ")).Count);
        }

        [Test]
        public void ArtThatIsNoImageIsOneErrorAndItsFilesAreLeft() {
            string root=Library.NewFolder();
            // The art is a text file, so loading it fails; that counts one error and leaves
            // a.mp3's bytes as they were.
            File.WriteAllText(Path.Combine(root, "folder.jpg"), "not an image");
            string mp3=Library.Mp3(root, "a.mp3");
            byte[] before=File.ReadAllBytes(mp3);
            var log=Update(UpdateMode.Default, root);
            StringAssert.StartsWith("** ERROR: ", log[0]);
            Assert.AreEqual("---- 0 added covers, 0 replaced covers, 0 untouched files, 1 errors ----", log[1]);
            Assert.AreEqual(before, File.ReadAllBytes(mp3));
        }

        [Test]
        public void AsyncUpdateAsksReportsRunningAndCancels() {
            // A root that doesn't exist makes the synchronous update throw instead of logging.
            Assert.Throws<InvalidOperationException>(() => Update(UpdateMode.Default, Path.Combine(Library.NewFolder(), "missing")));
            string root=Library.NewFolder();
            Library.Art(root, "folder.jpg", 100, 100);
            string first=Library.Mp3(root, "a.mp3");
            string second=Library.Mp3(root, "b.mp3");
            var events=new List<string>();
            var done=new ManualResetEvent(false);
            using (var model=new Mp3LibraryModel()) {
                var view=new View();
                model.View=view;
                model.ActionLogged+=(message, strength) => events.Add(message);
                model.RunningChanged+=running => { events.Add("running "+running); if (!running) done.Set(); };
                // With Answer false the run is declined: only the cancellation message is logged,
                // and RunningChanged is never raised.
                model.UpdateCoversAsync(UpdateMode.Default, root, 200);
                Assert.AreEqual(new[] { "Operation cancelled." }, events);

                events.Clear();
                view.Answer=true;
                // This handler is added after the one that records events, so each message is
                // recorded before this handler asks to cancel; the first added cover therefore
                // stops the run before the second file.
                model.ActionLogged+=(message, strength) => model.Cancel();
                model.UpdateCoversAsync(UpdateMode.Default, root, 200);
                // Waits up to ten seconds for the background run to raise RunningChanged(false).
                Assert.IsTrue(done.WaitOne(10000));
            }
            Assert.AreEqual("running True", events[0]);
            StringAssert.StartsWith("Added cover: ", events[1]);
            Assert.AreEqual("Operation cancelled", events[2]);
            StringAssert.StartsWith("---- 1 added covers", events[3]);
            Assert.AreEqual("running False", events[4]);
            // Which of the two files got the cover isn't fixed, so only their sum is checked.
            Assert.AreEqual(1, Library.Pictures(first).Length+Library.Pictures(second).Length);
        }

        [Test]
        public void ArtFileNamesAreSplitTrimmedAndJoined() {
            using (var model=new Mp3LibraryModel()) {
                char separator=Path.PathSeparator;
                // The defaults are joined with Path.PathSeparator, which differs between
                // platforms.
                Assert.AreEqual("folder.jpg"+separator+"Front.jpg", model.GetArtFileNames());
                model.ClearArtFileNames();
                // Names are trimmed, and the empty piece between two separators is dropped.
                model.AddArtFileNames(" cover.jpg "+separator+separator+"art.png");
                Assert.AreEqual("cover.jpg"+separator+"art.png", model.GetArtFileNames());
                model.ClearArtFileNames();
                // A cleared list joins to an empty string, so only x.jpg is added.
                model.AddArtFileNames(model.GetArtFileNames()+"x.jpg");
                Assert.AreEqual("x.jpg", model.GetArtFileNames());
            }
        }
    }
}
