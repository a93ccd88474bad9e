/*
 * Drives Form1's Upload and View Ranking buttons against the ranking server and browser reached
 * through the environment. The tests check the message texts, what is written back to stat.dat,
 * and what the browser was told to open.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tool.Tests
{
	/// <summary>
	/// Run through stubs/run: the stand-in ranking server behind http_proxy, the stand-in browser on
	/// PATH.
	/// </summary>
	public class UploadTests
	{
		/// <summary>
		/// Makes an empty temp file and names it in BROWSER_LOG for the browser process to write
		/// to; it must be called before the form launches the browser.
		/// </summary>
		static string BrowserLog()
		{
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("BROWSER_LOG", log);
			return log;
		}
		// The browser runs apart from the tool; waits until it has written its log.
		static string Opened(string log)
		{
			// Polls up to 100 times at 100 ms, about 10 seconds in all. If the log is still empty,
			// the empty text is returned and the caller's match fails.
			for (int i = 0; i < 100 && new FileInfo(log).Length == 0; i++) Thread.Sleep(100);
			return File.ReadAllText(log);
		}

		[Fact]
		public void UploadShowsRankAndMarksSent()
		{
			string log = BrowserLog();
			using (var game = new Game())
			using (var boxes = new Boxes("OK", "Yes")) {
				File.WriteAllBytes("config.dat", Game.Config());
				// A score of 1000000000 is meant to place first.
				game.Write(score: 1000000000);
				using (var form = FormExtensions.Open()) {
					form.Get<Button>("buttonUpload").PerformClick();
					Assert.Matches(@"^You marked rank 1\. \(total [1-9][0-9]* records\)\.$", boxes.Texts[0]);
					Assert.Equal("View ranking?", boxes.Texts[1]);
					byte[] stat = File.ReadAllBytes("stat.dat");
					// In stat.dat, key (0) and score (4) take 4 bytes each, the name takes bytes
					// 8–23 and zeros take 24–71, so 40–71 now hold 32 hex characters and the int
					// at 72, isSend, is 1.
					Assert.Matches("^[0-9a-f]{32}$", Encoding.ASCII.GetString(stat, 40, 32));
					Assert.Equal(1, BitConverter.ToInt32(stat, 72));
					Assert.False(form.Get<Button>("buttonUpload").Enabled);
					Assert.StartsWith("Score Name：ABC\nScore：1000000000\n", form.Get<Label>("labelHighScore").Text);
				}
				Assert.Matches(@"^open http://\S+/index_en\.php\n(.*\n)*1\. ABC 1000000000 ", Opened(log));

				// The same replay, sent again from another folder, is refused.
				byte[] replay = File.ReadAllBytes(Game.Replay);
				// Game.Write gives the new replay a fresh seed, so copying the earlier bytes over
				// it is what makes the server see a duplicate.
				using (var again = new Game()) {
					File.WriteAllBytes("config.dat", Game.Config());
					again.Write(score: 1000000000);
					File.WriteAllBytes(Game.Replay, replay);
					byte[] stat = File.ReadAllBytes("stat.dat");
					boxes.Texts.Clear();
					using (var form = FormExtensions.Open()) {
						form.Get<Button>("buttonUpload").PerformClick();
					}
					Assert.Equal(new[] { "This replay is already registered." }, boxes.Texts);
					// A refused upload leaves stat.dat byte-for-byte unchanged.
					Assert.Equal(stat, File.ReadAllBytes("stat.dat"));
				}
			}
		}

		[Fact]
		public void NothingSentOrMarkedOnFailure()
		{
			using (var game = new Game())
			using (var boxes = new Boxes()) {
				File.WriteAllBytes("config.dat", Game.Config());
				game.Write(slowRate: 0);
				byte[] stat = File.ReadAllBytes("stat.dat");
				using (var form = FormExtensions.Open()) {
					IWebProxy proxy = WebRequest.DefaultWebProxy;
					// A proxy on loopback port 9 makes the connection fail. The finally block
					// restores the old proxy for the tests that follow.
					WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
					try {
						form.Get<Button>("buttonUpload").PerformClick();
					} finally {
						WebRequest.DefaultWebProxy = proxy;
					}
					Assert.EndsWith("\nStatus: ConnectFailure", Assert.Single(boxes.Texts));
					Assert.Equal(stat, File.ReadAllBytes("stat.dat"));

					// The best replay turned too slow after the start.
					game.Write(slowRate: 8193);
					boxes.Texts.Clear();
					form.Get<Button>("buttonUpload").PerformClick();
					Assert.Equal(new[] { "Too slow frame rate." }, boxes.Texts);
					Assert.Equal(stat, File.ReadAllBytes("stat.dat"));
				}
			}
		}

		[Fact]
		public void ViewRankingOpensTheRankingPage()
		{
			string log = BrowserLog();
			using (var game = new Game())
			using (var boxes = new Boxes()) {
				File.WriteAllBytes("config.dat", Game.Config());
				game.Write();
				using (var form = FormExtensions.Open()) {
					form.Get<Button>("buttonViewRanking").PerformClick();
				}
				// Only the ranking page is opened, and no message box appears.
				Assert.Matches(@"^open http://\S+/index_en\.php\nRanking\n", Opened(log));
				Assert.Empty(boxes.Texts);
			}
		}
	}
}
