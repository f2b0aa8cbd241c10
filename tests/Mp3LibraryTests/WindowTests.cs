/*
 * Builds the real window through AppController with a temp folder as its argument, then checks it
 * through its controls: the log box's lines, which inputs are enabled, and the art written into
 * MP3 files. The Factory hands WinView's real views the model and also keeps it, so tests can
 * raise the model's ActionLogged and RunningChanged directly. No Application.Run drives the
 * window, so every test pumps messages itself with Application.DoEvents. An update is waited for
 * by watching the update button come back enabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mp3LibraryViewed;
using NUnit.Framework;
using WinController;
using WinView;

namespace Mp3LibraryTests {

    /// <summary>
    /// The window as WinProgram joins it, under a display such as Xvfb's.
    /// </summary>
    public class WindowTests {
        /// <summary>WinView's factory, keeping the model that it is handed.</summary>
        private class Factory : IViewFactory {
            /// <summary>
            /// Kept so tests can call OnActionLogged and OnRunningChanged on the same model the
            /// views listen to.
            /// </summary>
            public Mp3LibraryModelbase Model;
            public void Make(AppController controller, Mp3LibraryModelbase modelbase) {
                Model=modelbase;
                new AppViewFactory().Make(controller, modelbase);
            }
        }

        private AppController window;
        private Factory factory;
        private string root;

        [SetUp]
        public void Show() {
            root=Library.NewFolder();
            factory=new Factory();
            // The root goes in as the only argument, which the window then shows as its folder.
            window=new AppController(new[] { root }, factory);
            window.Show();
            // Lets the shown window handle its pending messages before a test looks at it.
            Application.DoEvents();
        }

        [TearDown]
        public void Close() { window.Dispose(); }

        private string[] Log() {
            var lines=new string[window.logBox.Items.Count];
            window.logBox.Items.CopyTo(lines, 0);
            return lines;
        }

        /// <summary>Clicks Update and pumps events until the inputs are enabled again.</summary>
        private void Update() {
            window.updateButton.PerformClick();
            DateTime end=DateTime.Now.AddSeconds(20);
            // Pumps at least once, and gives up after 20 seconds even if the button never comes
            // back enabled.
            do Application.DoEvents(); while (!window.updateButton.Enabled && DateTime.Now<end);
        }

        [Test]
        public void StartShowsTheFolderTheArtNamesAndTheHelp() {
            Assert.AreEqual(root, window.rootNameTextBox.Text);
            Assert.AreEqual(factory.Model.GetArtFileNames(), window.fileNamesTextBox.Text);
            // The help takes 12 lines, which is why later tests find the update's first line at
            // Log()[12].
            Assert.AreEqual(12, Log().Length);
            StringAssert.StartsWith("This program updates MP3 files", Log()[0]);
        }

        [Test]
        public void VerboseAndLimitSizeBoxesSetTheLogAndTheSizeBox() {
            var verbose=(CheckBox)window.Controls.Find("verboseCheckBox", true)[0];
            for (int line=0; line<20; line++) factory.Model.OnActionLogged("line "+line, Strength.Normal);
            Application.DoEvents();
            verbose.Checked=false;
            Application.DoEvents();
            // Unchecking verbose keeps only the latest of the 20 lines.
            Assert.AreEqual(new[] { "line 19" }, Log());
            factory.Model.OnActionLogged("one", Strength.Normal);
            Assert.AreEqual(new[] { "one" }, Log());
            verbose.Checked=true;
            factory.Model.OnActionLogged("two", Strength.Indent);
            // With verbose back on, lines are appended, and Indent adds four spaces.
            Assert.AreEqual(new[] { "one", "    two" }, Log());
            window.limitSizeCheckBox.Checked=false;
            // Turning the size limit off disables the size box.
            Assert.IsFalse(window.maxSizeUpDown.Enabled);
        }

        [Test]
        public void RunningDisablesTheInputsAndEnablesCancel() {
            Control[] inputs={ window.rootNameTextBox, window.browseButton, window.fileNamesTextBox, window.limitSizeCheckBox,
                window.maxSizeUpDown, window.replaceCheckBox, window.whatifCheckBox, window.updateButton };
            factory.Model.OnRunningChanged(true);
            // While running, all eight inputs are disabled and only Cancel is enabled.
            Assert.IsTrue(Array.TrueForAll(inputs, input => !input.Enabled) && window.cancelButton.Enabled);
            factory.Model.OnRunningChanged(false);
            Assert.IsTrue(Array.TrueForAll(inputs, input => input.Enabled) && !window.cancelButton.Enabled);
        }

        [Test]
        public void WhatIfUpdateRunsInTheBackgroundAndLogs() {
            Library.Art(root, "folder.jpg", 400, 300);
            string mp3=Library.Mp3(root, "a.mp3");
            window.whatifCheckBox.Checked=true;
            Update();
            StringAssert.StartsWith("[What-if] Added cover: "+mp3, Log()[12]);
            // The totals line carries the what-if prefix too.
            Assert.AreEqual("[What-if] ---- 1 added covers, 0 replaced covers, 0 untouched files, 0 errors ----", Log()[13]);
            Assert.IsTrue(window.updateButton.Enabled);
        }

        [Test]
        public void UpdateAfterOkWithoutLimitKeepsTheArtSize() {
            Library.Art(root, "folder.jpg", 400, 300);
            string mp3=Library.Mp3(root, "a.mp3");
            window.limitSizeCheckBox.Checked=false;
            // Answers the update's question with OK once its box is up.
            var answer=new Timer { Interval=200 };
            answer.Tick+=(sender, e) => {
                foreach (Form form in Application.OpenForms) {
                    foreach (Control control in form.Controls) {
                        // Only the top-level controls of forms other than the window are searched,
                        // and the timer stops before the click so OK is clicked only once.
                        if (form!=window && control.Text=="OK") { answer.Stop(); ((Button)control).PerformClick(); return; }
                    }
                }
            };
            answer.Start();
            Update();
            StringAssert.StartsWith("---- 1 added covers", Log()[13]);
            // Without the limit, the art is written at its full 400 by 300.
            Assert.AreEqual(new[] { new Size(400, 300) }, Library.Pictures(mp3));
        }
    }
}
