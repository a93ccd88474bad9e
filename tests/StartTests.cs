/*
 * Checks what Form1 shows when it opens: the flags read from config.dat and the best replay's
 * score label, and whether Upload is enabled.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tool.Tests
{
	public class StartTests
	{
		[Fact]
		public void ShowsConfigAndBestReplay()
		{
			using (var game = new Game()) {
				string[] ticked = { "checkBoxFullscreen", "checkBoxDisableBGM", "checkBoxDisableBG", "checkBoxLoadBGM" };
				System.IO.File.WriteAllBytes("config.dat", Game.Config(ticked));
				game.Write();
				using (var boxes = new Boxes())
				using (var form = FormExtensions.Open()) {
					// Name, score and level 5 come from the replay and stat.dat written by
					// Game.Write, and its default slowRate of 8192 is shown as 12.50%.
					Assert.Equal("Score Name：ABC\nScore：1000\nLevel：5\nSlow Rate：12.50%", form.Get<Label>("labelHighScore").Text);
					Assert.True(form.Get<Button>("buttonUpload").Enabled);
					// Nothing has changed yet, so Save starts disabled.
					Assert.False(form.Get<Button>("buttonSave").Enabled);
					foreach (var flag in Game.Flags) {
						Assert.Equal(ticked.Contains(flag.box), form.Get<CheckBox>(flag.box).Checked);
					}
					Assert.Empty(boxes.Texts);
				}
			}
		}
		/// <summary>
		/// The upload states LoadHighScore chooses besides OK.
		/// </summary>
		[Theory]
		[InlineData("no stat", "File not found.")]
		[InlineData("bad key", "Failed replay author check.")]
		[InlineData("too slow", "Your data not found.")]
		[InlineData("sent", "Score Name：ABC\nScore：1000\nLevel：5\nSlow Rate：12.50%")]
		public void UploadDisabledUnlessSendable(string state, string label)
		{
			using (var game = new Game()) {
				System.IO.File.WriteAllBytes("config.dat", Game.Config());
				// Each state changes one input. A bad key stores the score without the XOR, too
				// slow raises slowRate one above 8192, and sent sets isSend to 1.
				game.Write(authentic: state != "bad key", slowRate: state == "too slow" ? 8193 : 8192, isSend: state == "sent" ? 1 : 0);
				// The replay is left in place, so only the stat file is missing.
				if (state == "no stat") System.IO.File.Delete("stat.dat");
				using (var boxes = new Boxes())
				using (var form = FormExtensions.Open()) {
					Assert.Equal(label, form.Get<Label>("labelHighScore").Text);
					Assert.False(form.Get<Button>("buttonUpload").Enabled);
					// Only the missing stat file raises a message box; the other states show their
					// result in the label alone.
					Assert.Equal(state == "no stat" ? new[] { "Stat file not found." } : new string[0], boxes.Texts);
				}
			}
		}
	}
}
