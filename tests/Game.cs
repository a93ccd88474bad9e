using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using blocksum_tool;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tool.Tests
{
	/// <summary>
	/// A temp game folder made the working folder, with the files the game leaves in the layouts
	/// Form1 reads.
	/// </summary>
	class Game : IDisposable
	{
		// Each box's int in config.dat, and whether the box is ticked when that int is 0.
		public static readonly (string box, int offset, bool inverted)[] Flags = {
			("checkBoxFullscreen", 108, false), ("checkBoxDisableBGM", 240, true), ("checkBoxDisableSE", 244, true),
			("checkBoxDisableBG", 248, true), ("checkBoxDisableNet", 252, true), ("checkBoxLoadBGM", 256, false),
			("checkBoxDisableVsync", 260, true) };
		public const string Replay = "replay/system/best_ABC.dat";
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly string home = Environment.CurrentDirectory;

		public Game()
		{
			Directory.CreateDirectory(Path.Combine(dir, "replay/system"));
			Environment.CurrentDirectory = dir;
		}
		/// <summary>
		/// 264 bytes of ASCII-range filler (a zero after the version chars, as the game writes),
		/// with the seven flags set so that the named boxes are ticked.
		/// </summary>
		public static byte[] Config(params string[] ticked)
		{
			byte[] config = Enumerable.Range(0, 264).Select(i => (byte)(i % 90 + 30)).ToArray();
			config[11] = 0;
			foreach (var flag in Flags) {
				BitConverter.GetBytes(ticked.Contains(flag.box) != flag.inverted ? 1 : 0).CopyTo(config, flag.offset);
			}
			return config;
		}
		/// <summary>
		/// stat.dat (key 255, replay name "ABC") and the best replay, with a new seed; its key is the
		/// score XOR 255 unless it is not authentic.
		/// </summary>
		public void Write(int score = 1000, bool authentic = true, int slowRate = 8192, int isSend = 0)
		{
			var stat = new BinaryWriter(File.Create("stat.dat"));
			stat.Write(255u); stat.Write(score); stat.Write("ABC".PadRight(16, '\0').ToCharArray());
			stat.Write(new byte[48]); stat.Write(isSend);
			stat.Close();
			var replay = new BinaryWriter(File.Create(Replay));
			replay.Write("RPLY\x06\0\0\0ABC\0\0\x01\0\x08".ToCharArray()); replay.Write(score);
			replay.Write(Guid.NewGuid().GetHashCode()); replay.Write(authentic ? score ^ 255 : score);
			replay.Write(9); replay.Write(3); replay.Write(5); replay.Write(slowRate);
			replay.Close();
		}
		public void Dispose()
		{
			Environment.CurrentDirectory = home;
			Directory.Delete(dir, true);
		}
	}

	/// <summary>
	/// Answers Mono's message boxes in turn with the given buttons (then OK or No), keeping their
	/// texts.
	/// </summary>
	class Boxes : IDisposable
	{
		public readonly List<string> Texts = new List<string>();
		readonly Queue<string> answers;
		readonly Timer timer = new Timer { Interval = 50 };

		public Boxes(params string[] answers)
		{
			this.answers = new Queue<string>(answers);
			timer.Tick += delegate {
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
				if (box == null) return;
				Texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
				string answer = this.answers.Count > 0 ? this.answers.Dequeue() : "OK";
				var buttons = box.Controls.OfType<Button>().ToDictionary(b => b.Text.Replace("&", ""));
				(buttons.ContainsKey(answer) ? buttons[answer] : buttons["No"]).PerformClick();
			};
			timer.Start();
		}
		public void Dispose()
		{
			timer.Dispose();
		}
	}

	static class FormExtensions
	{
		/// <summary>
		/// Creates and shows Form1 as Program does.
		/// </summary>
		public static Form1 Open()
		{
			var form = new Form1();
			form.Show();
			return form;
		}
		public static T Get<T>(this Form1 form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}
	}
}
