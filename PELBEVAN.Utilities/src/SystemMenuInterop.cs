/*
 * Declares the user32 calls that fetch a window's system menu and insert an item into it, along
 * with a MENUITEMINFO layout and flag enums for building that item. A caller gets the menu handle
 * from GetSystemMenu with bRevert 0, builds a MENUITEMINFO through its constructor, and passes it
 * by reference to InsertMenuItem.
 */
using System;
using System.Runtime.InteropServices;

namespace PELBEVAN.Utilities
{
    /// <summary>任意の拡張ボタンを追加する Win32API の WAP
    /// </summary>
    public class SystemMenuInterop
    {
        /// <summary>システム メニューのコピーを取得、またはシステム メニューを元の状態に戻すことを許可 
        /// <seealso cref="http://msdn.microsoft.com/ja-JP/library/cc429828.aspx">Win32 API</seealso></summary>
        /// <param name="hWnd">システム メニューを取得する対象ウィンドウのハンドル</param>
        /// <param name="bRevert">システム メニューを元の状態に戻す場合は true、コピーのハンドルを取得する場合は false</param>
        /// <returns>
        /// bRevertパラメータが false の場合、戻り値はシステム メニューのコピーのハンドルです。
        /// bRevertパラメータが true の場合、戻り値は NULL になります。
        /// </returns>
        [DllImport("USER32.DLL")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);

        /// <summary>メニュー アイテムの情報を指定して、メニュー バーにメニュー アイテムを挿入
        /// <seealso cref="http://msdn.microsoft.com/ja-JP/library/cc429472.aspx">Win32 API</seealso></summary>
        /// <param name="hMenu">変更するメニューのハンドル。</param>
        /// <param name="uItem">メニュー アイテム。</param>
        /// <param name="fByPosition">uItemの意味。</param>
        /// <param name="lpmii">挿入するメニュー アイテムを指定するMENUITEMINFO構造体。</param>
        /// <returns>関数が成功すると、TRUE。それ以外の場合は FALSE。エラー情報を取得するには、GetLastErrorを呼び出します。</returns>
        [DllImport("USER32.DLL")]
        public static extern bool InsertMenuItem(IntPtr hMenu, uint uItem, bool fByPosition, ref MENUITEMINFO lpmii);



        /// <summary>
        /// The fields follow the order of the Win32 structure, because a C# struct is laid out
        /// sequentially in declaration order when marshalled.
        /// </summary>
        public struct MENUITEMINFO
        {
            uint cbSize;
            uint fMask;
            uint fType;
            uint fState;
            uint wID;
            IntPtr hSubMenu;
            IntPtr hbmpChecked;
            IntPtr hbmpUnchecked;
            uint dwItemData;
            /// <summary>
            /// No CharSet is given here or on InsertMenuItem, so the string is marshalled as ANSI
            /// and the call resolves to the InsertMenuItemA entry point.
            /// </summary>
            string dwTypeData;
            uint cch;
            IntPtr hbmpItem;

            public MENUITEMINFO(MenuItemMasks mask, MenuItemTypes type, uint id, string typeData)
            {
                // cbSize holds the marshalled size of the whole struct, which the API reads to
                // know which fields are present.
                this.cbSize = (uint)Marshal.SizeOf(typeof(MENUITEMINFO));
                this.fMask = (uint)mask;
                this.fType = (uint)type;
                this.fState = 0;
                this.wID = id;
                this.hSubMenu = IntPtr.Zero;
                this.hbmpChecked = IntPtr.Zero;
                this.hbmpUnchecked = IntPtr.Zero;
                this.dwItemData = 0;
                this.dwTypeData = typeData;
                this.cch = 0;
                this.hbmpItem = IntPtr.Zero;
            }
        }


        /// <summary>
        /// Mask bits select which fields the API reads; a text item with an id uses ID | String,
        /// which is 0x02 | 0x40 = 0x42.
        /// </summary>
        [FlagsAttribute]
        public enum MenuItemMasks : uint
        {
            Bitmap = 0x00000080,
            CheckMarks = 0x00000008,
            Data = 0x00000020,
            FType = 0x00000100,
            ID = 0x00000002,
            State = 0x00000001,
            String = 0x00000040,
            SubMenu = 0x00000004,
            Type = 0x00000010
        }

        [FlagsAttribute]
        public enum MenuItemTypes : uint
        {
            Bitmap = 0x00000004,
            MenuBarBreak = 0x00000020,
            MenuBreak = 0x00000040,
            OwnerDraw = 0x00000100,
            RadioCheck = 0x00000200,
            RightJustify = 0x00004000,
            RightOrder = 0x00002000,
            Separator = 0x00000800,
            String = 0x00000000
        }

        /// <summary>
        /// Several members share values: DISABLED and GRAYED are both 3, and ENABLED, UNCHECKED and
        /// UNHILITE are all 0, so ToString on such a value returns only one of those names.
        /// </summary>
        [FlagsAttribute]
        public enum MenuItemState : uint
        {
            CHECKED = 0x00000008,
            DEFAULT = 0x00001000,
            DISABLED = 0x00000003,
            ENABLED = 0x00000000,
            GRAYED = 0x00000003,
            HILITE = 0x00000080,
            UNCHECKED = 0x00000000,
            UNHILITE = 0x00000000
        }
    }
}
