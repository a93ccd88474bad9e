/*
 * Starts the Windows Forms message loop with a new Form1 as its main window.
 */
using System;
using System.Windows.Forms;

namespace blocksum_tool
{
	static class Program
	{
		/// <summary>
		/// アプリケーションのエントリ ポイント
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
