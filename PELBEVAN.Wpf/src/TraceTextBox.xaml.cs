/*
 * Line view like TextViewBox, but backed by a FixedSizeList whose capacity is MaxLines, 1000 by
 * default. Setting MaxLines replaces the list with a new one, so all current lines are dropped,
 * and rebinds listBox when it exists. Appends refresh the view explicitly because the binding gets
 * no change notifications.
 */
using System.Windows;
using System.Windows.Controls;
using PELBEVAN.Utilities;

namespace PELBEVAN.Wpf
{
    public partial class TraceTextBox : UserControl
    {
        FixedSizeList<string> textLines;
        int maxLines;

        public TraceTextBox()
        {
            // Runs before InitializeComponent, so listBox is still null here and the new list is
            // bound on the next line.
            MaxLines = 1000;
            this.InitializeComponent();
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
                while ((line = sr.ReadLine()) != null)
                {
                    AppendText(line, false);
                }
                this.listBox.Items.Refresh();
            }
        }

        /// <summary>
        /// 最大行数
        /// </summary>
        public int MaxLines
        {
            get => maxLines;
            set
            {
                maxLines = value;
                textLines = new FixedSizeList<string>(value);
                // Null only during the call from the constructor, before the XAML content is
                // created.
                if (this.listBox != null)
                {
                    this.listBox.ItemsSource = textLines;
                }
            }
        }
    }
}
