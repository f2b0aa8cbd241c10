/*
 * Starts a Windows Forms application and runs its message loop with an AppController as the main
 * form. The AppController is built from the command-line arguments and a factory. The factory's
 * Make creates an AppView, which registers itself as the model's view and subscribes to the
 * model's logging, running and verbosity events. The view then mirrors model state onto the
 * controller's controls and asks yes/no questions through message boxes.
 */
using System;
using System.Windows.Forms;
using Mp3LibraryViewed;
using WinController;

namespace WinView {

    /// <summary>
    /// Contains the application entry point.
    /// </summary>
    static class WinProgram {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Application.Run(new AppController(args, new AppViewFactory()));
        }
    }

    /// <summary>
    /// Manufactures AppView objects.
    /// </summary>
    class AppViewFactory : IViewFactory {
        /// <summary>
        /// The new view is not returned; the constructor's registration on the model keeps it
        /// referenced.
        /// </summary>
        public void Make(AppController controller, Mp3LibraryModelbase modelbase) { new AppView(controller, modelbase); }
    }
    
    /// <summary>
    /// A GUI implementation of an Mp3LibraryViewed.IAppView.
    /// </summary>
    class AppView : IAppView {
        private AppController appController;
        private Mp3LibraryModelbase modelbase;
        
        public AppView(AppController controller, Mp3LibraryModelbase modelbase) {
            this.appController=controller;
            this.modelbase=modelbase;
            modelbase.View=this;
            modelbase.ActionLogged+=Logger;
            modelbase.RunningChanged+=ChangeBusy;
            modelbase.IsVerboseChanged+=ChangeIsVerbose;
        }
        
        public bool Question(string message, string caption) {
            // With OKCancel buttons, pressing Cancel or closing the box gives a result other than
            // OK, so the method returns false.
            DialogResult result=MessageBox.Show(message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            return (result==DialogResult.OK || result==DialogResult.Yes);
        }
        
        /// <summary>
        /// While busy, all input controls are disabled and only Cancel is enabled; when idle it is
        /// the reverse.
        /// </summary>
        private void ChangeBusy(bool isBusy) {
            appController.rootLabel.Enabled=!isBusy;
            appController.rootNameTextBox.Enabled=!isBusy;
            appController.browseButton.Enabled=!isBusy;
            appController.namesLabel.Enabled=!isBusy;
            appController.fileNamesTextBox.Enabled=!isBusy;
            appController.limitSizeCheckBox.Enabled=!isBusy;
            appController.maxSizeUpDown.Enabled=!isBusy;
            appController.maxSizeLabel.Enabled=!isBusy;
            appController.replaceCheckBox.Enabled=!isBusy;
            appController.whatifCheckBox.Enabled=!isBusy;
            appController.updateButton.Enabled=!isBusy;
            appController.cancelButton.Enabled=isBusy;
        }

        private void ChangeIsVerbose() {
            appController.logBox.IsMultiline=modelbase.IsVerbose;
        }

        private void Logger(string message, Strength strength) {
            // A call from a worker thread is re-run synchronously on the controller's UI thread,
            // because controls may only be touched from their creating thread.
            if (appController.InvokeRequired) {
                appController.Invoke(new ActionLoggedEventHandler(Logger), message, strength);
            } else {
                // Indent strength maps to an indented line; every other strength maps to a plain
                // line.
                appController.logBox.AddMessage(message, (strength==Strength.Indent ? WinController.LogBox.LineType.Indent : WinController.LogBox.LineType.Plain));
            }
        }
    }
} // namespace WinView
