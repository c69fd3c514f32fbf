/*
 * Read-only multi-line view backed by a plain List that is bound to listBox. The list raises no
 * change notifications, so appends show up only after an explicit Items.Refresh.
 * AppendMultiLineText adds every line and then refreshes once.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace PELBEVAN.Wpf
{
    public partial class TextViewBox : UserControl
    {
        List<string> textLines = new List<string>();

        public TextViewBox()
        {
            this.InitializeComponent();
            // The same list instance stays bound for the control's whole life; Text clears and
            // refills it.
            this.listBox.ItemsSource = textLines;
        }

        public string Text
        {
            get => string.Join(System.Environment.NewLine, textLines.ToArray());
            set
            {
                textLines.Clear();
                AppendMultiLineText(value);
            }
        }

        public void AppendText(string text, bool refreshRequest = true)
        {
            textLines.Add(text);
            if (refreshRequest)
            {
                this.listBox.Items.Refresh();
            }
        }

        public void AppendMultiLineText(string multiLineText)
        {
            using (System.IO.StringReader sr = new System.IO.StringReader(multiLineText))
            {
                var line = string.Empty;
                // StringReader splits on \r\n, \r or \n. An empty string adds nothing, and a
                // trailing newline adds no extra empty line.
                while ((line = sr.ReadLine()) != null)
                {
                    AppendText(line, false);
                }
                this.listBox.Items.Refresh();
            }
        }
    }
}
