/*
 * ListBox that shows multi-line text one line per item, using its own default style. Setting Text
 * splits the value into lines, refills the bound list and refreshes once. Reading Text joins the
 * lines with Environment.NewLine, so any line-break style comes back as the platform one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// 複数行表示が可能なテキストビュー
    /// </summary>
    public class TextViewListBox : ListBox
    {
        /// <summary>
        /// TextViewListBox 静的コンストラクタです
        /// </summary>
        static TextViewListBox()
        {
            // Makes the control look up a default style keyed to this type instead of the ListBox
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextViewListBox), new FrameworkPropertyMetadata(typeof(TextViewListBox)));
        }

        List<string> textList = new List<string>();

        public TextViewListBox()
        {
            this.ItemsSource = textList;
        }

        public string Text
        {
            get => string.Join(System.Environment.NewLine, textList.ToArray());
            set
            {
                textList.Clear();
                // An empty string leaves the list empty; "a\nb\n" gives two items.
                using (System.IO.StringReader sr = new System.IO.StringReader(value))
                {
                    var line = string.Empty;
                    while ((line = sr.ReadLine()) != null)
                    {
                        textList.Add(line);
                    }
                }
                this.Items.Refresh();
            }
        }
    }
}
