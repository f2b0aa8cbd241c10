/*
 * Window that collects options for updating MP3 cover artwork and passes them to an
 * Mp3LibraryModel. The constructor stores the command-line arguments and view factory, then builds
 * the controls. The model is created only when the form is first shown; the controller and model
 * are then handed to the factory, and the log box and art names are set from the model. Later, the
 * update, cancel and verbose handlers forward control values to that model, and Dispose releases
 * it.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using Mp3LibraryViewed;
using Mp3Library;

namespace WinController {

    /// <summary>
    ///  A GUI controller that interacts with WinView.AppView to trigger actions in Mp3Library.Mp3LibraryModel.
    /// </summary>
    class AppController : Form {
        /// <summary>
        /// Command-line arguments; only the first is read, in Shown.
        /// </summary>
        private string[] args;
        private IViewFactory viewFactory;
        /// <summary>
        /// Null until Shown runs, so every handler that uses it relies on the form having been
        /// shown.
        /// </summary>
        private Mp3LibraryModel model;
        private System.ComponentModel.IContainer components;
        
        public AppController(string[] args, IViewFactory viewFactory) {
            this.args=args;
            this.viewFactory=viewFactory;
            InitializeComponent();
        }
        
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components!=null) components.Dispose();
                // Assumes the model was created in Shown; disposing a form that was never shown
                // would find it null.
                model.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private static string GetProductAndVersionText() {
            Assembly assembly=Assembly.GetExecutingAssembly();
            string result=assembly.GetName().Version.ToString();
            if (result.Length>3 && result.EndsWith(".0")) result=result.Substring(0, result.Length-2); // hide the last .0
            object[] customAttributes=assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (customAttributes.Length>0) {
                result=((AssemblyProductAttribute)customAttributes[0]).Product+" v"+result;
            }
            return result;
        }
        
        private void AppController_Shown(object sender, EventArgs e) {
            this.Text=GetProductAndVersionText();
            // The first command-line argument, if any, prefills the root folder.
            if (args.Length>0) rootNameTextBox.Text=args[0];
            // The model is created in Shown rather than the constructor, so the view and log are
            // live before ShowHelp writes to them; the checkbox handler for verbose also relies on
            // the model existing.
            model=new Mp3LibraryModel();
            // The model exists before the factory receives it, so the view can attach to it at
            // once.
            viewFactory.Make(this, model);
            // The log box starts multi-line only if the model already reports verbose logging.
            logBox.IsMultiline=model.IsVerbose;
            // Shows the model's current art names; updateButton_Click reads this box back into the
            // model.
            fileNamesTextBox.Text=model.GetArtFileNames();
            model.ShowHelp();
        }
        
        private void browseButton_Click(object sender, EventArgs e) {
            using (FolderBrowserDialog dialog=new FolderBrowserDialog()) {
                // Opens the browser at the typed folder when one is given.
                if (!string.IsNullOrWhiteSpace(rootNameTextBox.Text)) dialog.SelectedPath=rootNameTextBox.Text;
                DialogResult result=dialog.ShowDialog();
                if (result==DialogResult.OK) rootNameTextBox.Text=dialog.SelectedPath;
            }
        }
        
        private void limitSizeCheckBox_CheckedChanged(object sender, EventArgs e) {
            // The limit checkbox starts checked, so the up-down starts enabled.
            maxSizeUpDown.Enabled=limitSizeCheckBox.Checked;
        }
        
        private void verboseCheckBox_CheckedChanged(object sender, EventArgs e) {
            // Verbose is on only for Checked; any other check state turns it off.
            model.IsVerbose=(verboseCheckBox.CheckState==CheckState.Checked);
        }
        
        private void updateButton_Click(object sender, EventArgs e) {
            // Replace and WhatIf are combined as flags, so both may be set at once.
            UpdateMode mode=UpdateMode.Default;
            if (replaceCheckBox.Checked) mode|=UpdateMode.ReplaceExisting;
            if (whatifCheckBox.Checked) mode|=UpdateMode.WhatIf;
            // The art file names are reloaded from the text box on every run so edits since the
            // last run take effect.
            model.ClearArtFileNames();
            model.AddArtFileNames(fileNamesTextBox.Text);
            // The size value is passed only when the limit checkbox is checked; else no art is
            // larger than the limit. The up-down range is 20 to 9999, default 200.
            model.UpdateCoversAsync(mode, rootNameTextBox.Text, limitSizeCheckBox.Checked ? (int)maxSizeUpDown.Value : int.MaxValue);
        }
        
        private void cancelButton_Click(object sender, EventArgs e) { model.Cancel(); }
        
        /// <summary>
        /// Lays out a fixed-height top panel for the inputs and buttons; the log box fills the
        /// bottom panel. Cancel starts disabled, and the size limit starts at 200.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppController));
            this.rootNameTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.replaceCheckBox = new System.Windows.Forms.CheckBox();
            this.whatifCheckBox = new System.Windows.Forms.CheckBox();
            this.updateButton = new System.Windows.Forms.Button();
            this.maxSizeLabel = new System.Windows.Forms.Label();
            this.maxSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.limitSizeCheckBox = new System.Windows.Forms.CheckBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.rootLabel = new System.Windows.Forms.Label();
            this.fileNamesTextBox = new System.Windows.Forms.TextBox();
            this.namesLabel = new System.Windows.Forms.Label();
            this.verboseCheckBox = new System.Windows.Forms.CheckBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.logBox = new WinController.LogBox();
            ((System.ComponentModel.ISupportInitialize)(this.maxSizeUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rootNameTextBox
            // 
            this.rootNameTextBox.Location = new System.Drawing.Point(86, 12);
            this.rootNameTextBox.Name = "rootNameTextBox";
            this.rootNameTextBox.Size = new System.Drawing.Size(200, 20);
            this.rootNameTextBox.TabIndex = 0;
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(293, 10);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 1;
            this.browseButton.Text = "Browse";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // replaceCheckBox
            // 
            this.replaceCheckBox.AutoSize = true;
            this.replaceCheckBox.Location = new System.Drawing.Point(12, 114);
            this.replaceCheckBox.Name = "replaceCheckBox";
            this.replaceCheckBox.Size = new System.Drawing.Size(172, 17);
            this.replaceCheckBox.TabIndex = 8;
            this.replaceCheckBox.Text = "Replace existing cover artwork";
            this.replaceCheckBox.UseVisualStyleBackColor = true;
            // 
            // whatifCheckBox
            // 
            this.whatifCheckBox.AutoSize = true;
            this.whatifCheckBox.Location = new System.Drawing.Point(270, 92);
            this.whatifCheckBox.Name = "whatifCheckBox";
            this.whatifCheckBox.Size = new System.Drawing.Size(60, 17);
            this.whatifCheckBox.TabIndex = 7;
            this.whatifCheckBox.Text = "What-if";
            this.whatifCheckBox.UseVisualStyleBackColor = true;
            // 
            // updateButton
            // 
            this.updateButton.Location = new System.Drawing.Point(12, 142);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(120, 23);
            this.updateButton.TabIndex = 10;
            this.updateButton.Text = "Update MP3 artwork";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // 
            // maxSizeLabel
            // 
            this.maxSizeLabel.AutoSize = true;
            this.maxSizeLabel.Location = new System.Drawing.Point(146, 92);
            this.maxSizeLabel.Name = "maxSizeLabel";
            this.maxSizeLabel.Size = new System.Drawing.Size(102, 13);
            this.maxSizeLabel.TabIndex = 6;
            this.maxSizeLabel.Text = "pixels wide and high";
            // 
            // maxSizeUpDown
            // 
            this.maxSizeUpDown.Location = new System.Drawing.Point(90, 90);
            this.maxSizeUpDown.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.maxSizeUpDown.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.maxSizeUpDown.Name = "maxSizeUpDown";
            this.maxSizeUpDown.Size = new System.Drawing.Size(52, 20);
            this.maxSizeUpDown.TabIndex = 5;
            this.maxSizeUpDown.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            // 
            // limitSizeCheckBox
            // 
            this.limitSizeCheckBox.AutoSize = true;
            this.limitSizeCheckBox.Checked = true;
            this.limitSizeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.limitSizeCheckBox.Location = new System.Drawing.Point(12, 92);
            this.limitSizeCheckBox.Name = "limitSizeCheckBox";
            this.limitSizeCheckBox.Size = new System.Drawing.Size(80, 17);
            this.limitSizeCheckBox.TabIndex = 4;
            this.limitSizeCheckBox.Text = "Limit size to";
            this.limitSizeCheckBox.UseVisualStyleBackColor = true;
            this.limitSizeCheckBox.CheckedChanged += new System.EventHandler(this.limitSizeCheckBox_CheckedChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.rootLabel);
            this.splitContainer1.Panel1.Controls.Add(this.fileNamesTextBox);
            this.splitContainer1.Panel1.Controls.Add(this.namesLabel);
            this.splitContainer1.Panel1.Controls.Add(this.rootNameTextBox);
            this.splitContainer1.Panel1.Controls.Add(this.browseButton);
            this.splitContainer1.Panel1.Controls.Add(this.limitSizeCheckBox);
            this.splitContainer1.Panel1.Controls.Add(this.maxSizeUpDown);
            this.splitContainer1.Panel1.Controls.Add(this.maxSizeLabel);
            this.splitContainer1.Panel1.Controls.Add(this.replaceCheckBox);
            this.splitContainer1.Panel1.Controls.Add(this.whatifCheckBox);
            this.splitContainer1.Panel1.Controls.Add(this.verboseCheckBox);
            this.splitContainer1.Panel1.Controls.Add(this.updateButton);
            this.splitContainer1.Panel1.Controls.Add(this.cancelButton);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.logBox);
            this.splitContainer1.Size = new System.Drawing.Size(384, 362);
            this.splitContainer1.SplitterDistance = 176;
            this.splitContainer1.SplitterWidth = 2;
            this.splitContainer1.TabIndex = 10;
            // 
            // rootLabel
            // 
            this.rootLabel.AutoSize = true;
            this.rootLabel.Location = new System.Drawing.Point(12, 15);
            this.rootLabel.Name = "rootLabel";
            this.rootLabel.Size = new System.Drawing.Size(62, 13);
            this.rootLabel.TabIndex = 12;
            this.rootLabel.Text = "Root folder:";
            // 
            // fileNamesTextBox
            // 
            this.fileNamesTextBox.Location = new System.Drawing.Point(86, 49);
            this.fileNamesTextBox.Name = "fileNamesTextBox";
            this.fileNamesTextBox.Size = new System.Drawing.Size(200, 20);
            this.fileNamesTextBox.TabIndex = 3;
            // 
            // namesLabel
            // 
            this.namesLabel.AutoSize = true;
            this.namesLabel.Location = new System.Drawing.Point(12, 52);
            this.namesLabel.Name = "namesLabel";
            this.namesLabel.Size = new System.Drawing.Size(73, 13);
            this.namesLabel.TabIndex = 2;
            this.namesLabel.Text = "Art file names:";
            // 
            // verboseCheckBox
            // 
            this.verboseCheckBox.AutoSize = true;
            this.verboseCheckBox.Checked = true;
            this.verboseCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.verboseCheckBox.Location = new System.Drawing.Point(270, 114);
            this.verboseCheckBox.Name = "verboseCheckBox";
            this.verboseCheckBox.Size = new System.Drawing.Size(102, 17);
            this.verboseCheckBox.TabIndex = 9;
            this.verboseCheckBox.Text = "Verbose logging";
            this.verboseCheckBox.UseVisualStyleBackColor = true;
            this.verboseCheckBox.CheckedChanged += new System.EventHandler(this.verboseCheckBox_CheckedChanged);
            // 
            // cancelButton
            // 
            this.cancelButton.Enabled = false;
            this.cancelButton.Location = new System.Drawing.Point(248, 142);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(120, 23);
            this.cancelButton.TabIndex = 11;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // logBox
            // 
            this.logBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logBox.IsMultiline = false;
            this.logBox.Location = new System.Drawing.Point(0, 0);
            this.logBox.Name = "logBox";
            this.logBox.Size = new System.Drawing.Size(384, 184);
            this.logBox.TabIndex = 0;
            // 
            // AppController
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 362);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AppController";
            this.Text = "AE";
            this.Shown += new System.EventHandler(this.AppController_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.maxSizeUpDown)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Controls are internal, so any code in this assembly can reach them.
        /// </summary>
        internal TextBox rootNameTextBox;
        private CheckBox verboseCheckBox;
        internal Button updateButton;
        internal Button cancelButton;
        internal CheckBox replaceCheckBox;
        internal CheckBox whatifCheckBox;
        internal NumericUpDown maxSizeUpDown;
        internal CheckBox limitSizeCheckBox;
        internal Label maxSizeLabel;
        internal LogBox logBox;
        internal TextBox fileNamesTextBox;
        internal Label namesLabel;
        internal Label rootLabel;
        internal Button browseButton;
        private SplitContainer splitContainer1;
    }

    /// <summary>Manufactures IAppView objects.</summary>
    interface IViewFactory {
        /// <summary>
        /// Called once from Shown with this form and the newly created model.
        /// </summary>
        void Make(AppController controller, Mp3LibraryModelbase modelbase);
    }
} // namespace WinController
