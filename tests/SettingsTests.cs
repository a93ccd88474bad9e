/*
 * Checks how Form1 loads, edits, resets and saves config.dat. Each test makes a temp game folder
 * with Game, writes the files there, and opens the form while a Boxes instance answers its message
 * boxes. The tests then drive the check boxes and buttons and compare the written bytes with
 * Game.Config. Boxes is created before the form so that prompts raised while the form opens are
 * answered and recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tool.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SaveChangesWritesTheBoxesOnly()
		{
			using (var game = new Game()) {
				game.Write();
				// SE and BG are inverted flags, so ticking them stores 0. For offset 244, ticked
				// (true) != inverted (true) gives false, so the int written is 0.
				File.WriteAllBytes("config.dat", Game.Config("checkBoxDisableSE", "checkBoxDisableBG"));
				using (var boxes = new Boxes())
				using (var form = FormExtensions.Open()) {
					var save = form.Get<Button>("buttonSave");
					form.Get<CheckBox>("checkBoxFullscreen").Checked = true;
					form.Get<CheckBox>("checkBoxDisableNet").Checked = true;
					form.Get<CheckBox>("checkBoxDisableVsync").Checked = true;
					form.Get<CheckBox>("checkBoxDisableSE").Checked = false;
					// Any box change enables Save until the changes are written.
					Assert.True(save.Enabled);
					save.PerformClick();
					Assert.False(save.Enabled);
					// The expected bytes keep Game.Config's filler and differ only in the seven
					// flag ints, so the save must leave every other byte of the file as it was.
					Assert.Equal(Game.Config("checkBoxFullscreen", "checkBoxDisableNet", "checkBoxDisableVsync", "checkBoxDisableBG"), File.ReadAllBytes("config.dat"));
					// Saved, so closing asks nothing.
					form.Close();
					// No prompt is recorded at all, so closing after a save raises no box.
					Assert.Empty(boxes.Texts);
				}
			}
		}

		[Fact]
		public void SaveWithoutConfigFileWritesAWholeRecord()
		{
			// No config.dat is written, so the form starts from its own defaults and reports the
			// missing file.
			using (new Game())
			using (var boxes = new Boxes()) {
				using (var form = FormExtensions.Open()) {
					Assert.Contains("Config file not found.", boxes.Texts);
					form.Get<CheckBox>("checkBoxLoadBGM").Checked = true;
					form.Get<Button>("buttonSave").PerformClick();
				}
				// Saving with no prior file still produces a full 264-byte record, not just the
				// flag ints.
				Assert.Equal(264, new FileInfo("config.dat").Length);
				// The texts are cleared so the second open is judged only on its own messages.
				boxes.Texts.Clear();
				using (var form = FormExtensions.Open()) {
					Assert.DoesNotContain("Config file not found.", boxes.Texts);
					foreach (var flag in Game.Flags) {
						// Only LoadBGM reads back ticked, which shows that the record written from
						// defaults round-trips.
						Assert.Equal(flag.box == "checkBoxLoadBGM", form.Get<CheckBox>(flag.box).Checked);
					}
				}
			}
		}

		[Fact]
		public void BackToDefaultOnlyAfterYes()
		{
			using (var game = new Game()) {
				game.Write();
				File.WriteAllBytes("config.dat", Game.Config("checkBoxFullscreen", "checkBoxDisableSE"));
				// The first confirmation gets No and the second gets Yes.
				using (var boxes = new Boxes("No", "Yes"))
				using (var form = FormExtensions.Open()) {
					var toDefault = form.Get<Button>("buttonToDefault");
					toDefault.PerformClick();
					// After No, the ticked boxes stay ticked and Save stays disabled, so nothing
					// counts as changed.
					Assert.True(form.Get<CheckBox>("checkBoxFullscreen").Checked && form.Get<CheckBox>("checkBoxDisableSE").Checked);
					Assert.False(form.Get<Button>("buttonSave").Enabled);
					toDefault.PerformClick();
					Assert.Equal(new[] { "Set default settings. OK?", "Set default settings. OK?" }, boxes.Texts);
					// After Yes, every one of the seven boxes is cleared.
					Assert.DoesNotContain(Game.Flags, flag => form.Get<CheckBox>(flag.box).Checked);
					form.Get<Button>("buttonSave").PerformClick();
				}
				// Effect level 256, the name cleared, then from show_fps to show_tutorial.
				byte[] expected = Game.Config();
				// The int at offset 12 becomes 256 and byte 16 becomes 0, on top of the untouched
				// filler.
				BitConverter.GetBytes(256).CopyTo(expected, 12);
				expected[16] = 0;
				// There are 3 + 7 + 7 + 15 = 32 ints.
				int[] defaults = new[] { 0, 0, 1 }.Concat(Enumerable.Range(0, 7)).Concat(Enumerable.Range(0, 7))
					.Concat(new[] { 200, 208, 203, 205, 44, 45, 46, 17, 31, 30, 32, 36, 37, 38, 0 }).ToArray();
				// BlockCopy counts bytes, so 128 bytes are 32 ints, covering offsets 112 to 239
				// and stopping just before the DisableBGM flag at 240.
				Buffer.BlockCopy(defaults, 0, expected, 112, 128);
				Assert.Equal(expected, File.ReadAllBytes("config.dat"));
			}
		}

		[Fact]
		public void ClosingAsksOnlyWithUnsavedChanges()
		{
			// The queued answers are used in order: Cancel for the first prompt, No for the
			// second, Yes for the third.
			using (var game = new Game())
			using (var boxes = new Boxes("Cancel", "No", "Yes")) {
				game.Write();
				File.WriteAllBytes("config.dat", Game.Config());
				// The form is not in a using block because the test checks that Close itself
				// disposes it.
				var form = FormExtensions.Open();
				form.Close();
				Assert.Empty(boxes.Texts);
				Assert.True(form.IsDisposed);

				form = FormExtensions.Open();
				form.Get<CheckBox>("checkBoxFullscreen").Checked = true;
				form.Close();
				// Cancel keeps the form open with its changes.
				Assert.True(form.Visible);
				form.Close();
				Assert.True(form.IsDisposed);
				// No closes the form without writing, so the file still has the unticked flags.
				Assert.Equal(Game.Config(), File.ReadAllBytes("config.dat"));

				form = FormExtensions.Open();
				form.Get<CheckBox>("checkBoxFullscreen").Checked = true;
				form.Close();
				// Yes writes the change before the form closes.
				Assert.Equal(Game.Config("checkBoxFullscreen"), File.ReadAllBytes("config.dat"));
				Assert.Equal(3, boxes.Texts.Count(text => text == "Save settings change?"));
			}
		}
	}
}
