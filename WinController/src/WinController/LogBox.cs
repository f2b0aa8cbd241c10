using System.Windows.Forms;

namespace WinController {

    /// <summary>
    /// A list of log messages that shows only the latest one unless it is multiline.
    /// </summary>
    class LogBox : ListBox {
        private bool isMultiline;

        public enum LineType { Plain, Indent }

        public LogBox() { HorizontalScrollbar=true; }

        public bool IsMultiline {
            get { return isMultiline; }
            set {
                isMultiline=value;
                if (!isMultiline && Items.Count>1) {
                    object latest=Items[Items.Count-1];
                    Items.Clear();
                    Items.Add(latest);
                }
            }
        }

        public void AddMessage(string message, LineType lineType) {
            if (!isMultiline) Items.Clear();
            Items.Add((lineType==LineType.Indent ? "    " : "")+message);
            TopIndex=Items.Count-1;
        }
    }
} // namespace WinController
