using System;
using System.Windows.Forms;

namespace PELBEVAN.Windows.Shell
{
	/// <summary>
	/// フォルダ選択ダイアログ (Windows Forms の FolderBrowserDialog) をオーナーウィンドウのハンドルを指定して表示します。
	/// </summary>
	public class FolderSelectDialog
	{
		private readonly IntPtr ownerHandle;

		/// <param name="ownerHandle">ダイアログのオーナーとなるウィンドウのハンドル</param>
		public FolderSelectDialog(IntPtr ownerHandle)
		{
			this.ownerHandle = ownerHandle;
		}

		/// <summary>
		/// 選択されたフォルダのパス
		/// </summary>
		public string SelectedPath { get; private set; }

		/// <summary>
		/// ダイアログを表示します。
		/// </summary>
		/// <param name="title">ダイアログに表示する説明文</param>
		/// <returns>フォルダが選択されたら true、キャンセルされたら false (SelectedPath はそのまま)</returns>
		public bool? ShowDialog(string title)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				dialog.Description = title;
				if (dialog.ShowDialog(new OwnerWindow(this.ownerHandle)) != DialogResult.OK)
				{
					return false;
				}
				this.SelectedPath = dialog.SelectedPath;
				return true;
			}
		}

		private class OwnerWindow : IWin32Window
		{
			public OwnerWindow(IntPtr handle)
			{
				this.Handle = handle;
			}

			public IntPtr Handle { get; private set; }
		}
	}
}
