/*
 * Windows Forms tool that edits a game's binary config.dat and uploads the best-score replay named
 * in stat.dat to a ranking server. On construction it reads the config into the checkboxes, reads
 * the stat file, then loads the best replay's header to decide whether upload is allowed. All
 * three steps share the form's fields config_data, stat_data, replay_data and orig_key. Uploading
 * posts the replay file, parses the server's newline-separated reply, marks the stat as sent,
 * rewrites stat.dat and then refreshes the upload state. Checkbox edits set a changed flag that
 * the Save button and the closing prompt act on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.Diagnostics;

namespace blocksum_tool
{
	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		//バージョン文字列
		public static string user_agent = "BLOCKSUM_Tool Ver0.5";
		//ゲームモード
		private static int accept_mode = 0;
		//受け付けるゲームバージョン
		private static char[] accept_version = new char[]{(char)1,(char)0,(char)8};
		/// <summary>
		/// Lines of the server's last success reply, split by UploadHighScore: index 1 is the rank,
		/// 3 a 32-char pass stored in stat_data, 4 the total record count.
		/// </summary>
		private string[] ok_code;
		
		/// <summary>
		/// Header of the most recently read best-score replay; written by LoadHighScore and
		/// UploadHighScore and read by ShowReplayData and CheckOriginalKey, so those two must run
		/// after a load.
		/// </summary>
		private Form1.ReplayData replay_data;
		/// <summary>
		/// Copy of stat_data.orig_key, set only by LoadStat; sent with each upload and used to
		/// check the replay's stored key. Stays 0 when the stat file cannot be opened.
		/// </summary>
		private uint orig_key;

		//構造体
		private struct ConfigData{
			/// <summary>
			/// Fields follow config.dat's byte order; with one byte per ASCII char the file is 24 +
			/// 80 + 12 + 8 + 56 + 56 + 28 = 264 bytes, and LoadConfig and SaveConfig must keep this
			/// same order.
			/// </summary>
			public int config_file_version;
			public uint dummy;
			public char[] config_version;
			public int effect_level;
			public char[] score_name;
			public int high_rank;
			public char[][] replay_name;
			public int tutorial_count;
			public int fullscreen;
			public int show_fps;
			public int[] use_pad;
			public int[][] pad_config;
			public int[][] key_config;
			public int show_tutorial;
			public int play_bgm;
			public int play_se;
			public int show_background;
			public int enable_network;
			public int bgm_load;
			public int enable_vsync;
		}
		/// <summary>
		/// Holds every config field, including ones the form never shows, so SaveConfig can write
		/// them back unchanged.
		/// </summary>
		private ConfigData config_data;
		//合致するリプレイバージョン
		private static uint accept_replay_version = 6;
		//ゲーム速度基準値
		private static int slow_rate_base = 65536;
		//ゲーム速度のボーダーライン
		private static int accept_slow_rate = Form1.slow_rate_base>>3;
		//設定変更フラグ
		private bool is_config_changed;
		//Stat.datファイル名
		private static string stat_file = "stat.dat";
		//Statデータ
		private Form1.StatData stat_data;
		
		//コンポーネント
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button buttonUpload;
		private System.Windows.Forms.Label labelHighScore;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button buttonViewRanking;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button buttonToDefault;
		private System.Windows.Forms.Button buttonSave;
		//設定ファイル名
		private string config_file = "config.dat";
		private System.Windows.Forms.CheckBox checkBoxDisableSE;
		private System.Windows.Forms.CheckBox checkBoxDisableBGM;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox checkBoxDisableNet;
		private System.Windows.Forms.CheckBox checkBoxDisableBG;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox checkBoxLoadBGM;
		private System.Windows.Forms.CheckBox checkBoxFullscreen;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox checkBoxDisableVsync;
		/// <summary>
		/// Upload states worked out by LoadHighScore; each one sets the Upload button and the score
		/// label, and only OK enables the button.
		/// </summary>
		private enum DataMode{
			NO_DATA,
			OUT_OF_RANK,
			OK,
			ALREADY_UP,
			AUTHER_ERROR,
			VERSION_ERROR
		}
		//リプレイヘッダ
		private struct ReplayData{
			/// <summary>
			/// Fields in replay header file order as read by LoadReplayHeader; a game_mode of 127
			/// is the value it presets, so a file that could not be opened reads as no record.
			/// </summary>
			public char[] header;
			public uint replay_version;
			public char[] score_name;
			public char game_mode;
			public char[] game_version;
			public int score;
			public uint seed;
			public uint orig_key;
			public int max_number;
			public int max_combo;
			public int level;
			public int slow_rate;
		}
		//状態データ
		private struct StatData{
			/// <summary>
			/// Fields in stat.dat order, 4+4+16+4+4+4+4+32+4 = 76 bytes with one byte per char.
			/// is_send becomes 1 after a successful upload, and LoadStat sets it to -1 when the
			/// file is missing.
			/// </summary>
			public uint orig_key;
			public int best_score;
			public char[] best_replay_name;
			public int max_number;
			public int max_chain;
			public int play_count;
			public uint play_time;
			public char[] one_time_pass;
			public int is_send;
		}
		/// <summary>
		/// The order matters: LoadHighScore needs stat_data and orig_key from LoadStat. Setting
		/// checkboxes in LoadConfig fires checkBox_CheckedChanged, which enables the Save button,
		/// so it is disabled again at the end.
		/// </summary>
		public Form1()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			//設定ファイルを読み込み、表示内容に反映
			LoadConfig();
			//状態ファイルを読み込む
			LoadStat();
			//ランキングを読み込んでアップロード状態を構築
			LoadHighScore();
			//設定ファイル書き出しボタンは不能状態
			buttonSave.Enabled = false;
		}
		///アップロードボタンが押されたときの処理
		private void buttonUpload_Click(object sender, System.EventArgs e)
		{
			UploadHighScore();
		}
		//ランキングアップロード
		public void UploadHighScore()
		{
			//エンコード取得
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding("euc-jp");
			//WebClientとhttpレスポンス生成
			System.Net.WebClient web_client;
			string ret = "";

			//最高スコアファイル
			string file_name = FormatBestFileName(new string(stat_data.best_replay_name));

			// The header is read again from disk so the checks below use the file as it is now; a
			// short file shows the error and aborts. A file that cannot be opened comes back with
			// game_mode 127, which fails the mode check below with a dialog.
			try{
				replay_data = this.LoadReplayHeader(file_name);
			}catch(System.IO.EndOfStreamException exp){
				System.Windows.Forms.MessageBox.Show(exp.Message);
				return;
			}
			// Only mode, replay version and slow rate are checked here, with dialogs; the key and
			// game version checks happen in LoadHighScore, which is what enables this button.
			if(!CheckReplayHeader(replay_data, true)) return;

			//POSTデータ作成
			web_client = new System.Net.WebClient();
			// The finally block disposes the client on every path, including the early return
			// after a WebException. orig_key goes in the query string, the file is posted with
			// UploadFile, and the reply bytes are decoded as EUC-JP.
			try{
				//エンコード指定
				web_client.Encoding = System.Text.Encoding.GetEncoding("euc-jp");
				//User-Agentへのヘッダ追加
				web_client.Headers.Add(System.Net.HttpRequestHeader.UserAgent, Form1.user_agent);
				//QueryStringへコンパイル密約発行キーを追加
				web_client.QueryString.Add("orig_key", orig_key.ToString());
				//サーバ側からの戻り値
				byte[] res = web_client.UploadFile("http://ranking.example/products/blocksum/ja/ranking/upload.php", file_name);
				//文字列に変換
				ret = enc.GetString(res);
			}catch(System.Net.WebException exp){
				System.Windows.Forms.MessageBox.Show(exp.Message + "\nStatus: " + exp.Status.ToString());
				return;
			}finally{
				//WebClientを破棄
				web_client.Dispose();
			}
			//アップロード成功
			if(ret.StartsWith("OK")){
				// Split into at most 5 parts, so anything after the fourth newline stays in the
				// last part. Expected lines: OK, zero-based rank, a line not used here, a 32-char
				// pass, total count; fewer than 5 lines makes the indexing below throw.
				ok_code = ret.Split(new string[]{"\n"}, 5, StringSplitOptions.None);
				
				//ランキングNoを取り出す
				int rank_no = 0;
				// TryParse leaves 0 when the line is not a number, and the rank is shown plus one,
				// so a reply rank of 0 is reported as rank 1.
				int.TryParse(ok_code[1], out rank_no);
				//総ランキング数を取り出す
				int total_no = 0;
				int.TryParse(ok_code[4], out total_no);
				
				// ToCharArray(0, 32) takes exactly the first 32 chars, matching the 32 bytes
				// SaveStat writes. The pass and is_send = 1 are saved before the refresh, so
				// LoadHighScore, which reads stat_data from memory, reports ALREADY_UP and
				// disables Upload.
				stat_data.one_time_pass = ok_code[3].ToCharArray(0, 32);
				stat_data.is_send = 1;
				SaveStat();
				
				//ランキング状態を読み込む
				LoadHighScore();
				//アップロードに成功したことを表示
				System.Windows.Forms.MessageBox.Show("You marked rank "+(rank_no+1)+". (total "+total_no+" records).");
				//ランキング画面を開くか確認
				System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("View ranking?", "", System.Windows.Forms.MessageBoxButtons.YesNo);
				if(result == System.Windows.Forms.DialogResult.Yes){
					OpenRanking();
				}
			//戻り値が得られなかった場合
			}else{
				//エラー文を表示
				System.Windows.Forms.MessageBox.Show(ret);
			}
		}
		/// <summary>
		/// Silent form used by LoadHighScore.
		/// </summary>
		private bool CheckReplayHeader(Form1.ReplayData rd)
		{
			return this.CheckReplayHeader(rd, false);
		}
		/// <summary>
		/// Accepts a header only when game_mode equals accept_mode, replay_version equals 6, and
		/// slow_rate is at most accept_slow_rate, 65536&gt;&gt;3 = 8192, that is 12.5% of the base;
		/// 8193 already fails. With dialog true the first failing check is explained in a message
		/// box.
		/// </summary>
		private bool CheckReplayHeader(Form1.ReplayData rd, bool dialog)
		{
			//モードチェック
			if(rd.game_mode != Form1.accept_mode){
				if(dialog){
					System.Windows.Forms.MessageBox.Show("Can't accept this game mode.");
				}
				return false;
			}
			//リプレイバージョンチェック
			if(rd.replay_version != Form1.accept_replay_version){
				if(dialog){
					System.Windows.Forms.MessageBox.Show("Can't accept this replay version.");
				}
				return false;
			}
			//ゲーム速度チェック
			if(rd.slow_rate > Form1.accept_slow_rate){
				if(dialog){
					System.Windows.Forms.MessageBox.Show("Too slow frame rate.");
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// ランキング閲覧の処理
		/// </summary>
		private static void OpenRanking()
		{
			//ランキングを開く
			Process.Start("http://ranking.example/products/blocksum/ja/ranking/index_en.php");
		}
		
		/// <summary>
		/// 最高スコアのファイル名整形
		/// </summary>
		/// <param name="filename">元のファイル名</param>
		/// <returns>ベストファイル名</returns>
		private string FormatBestFileName(string filename)
		{
			// The stored name is a fixed 16-char NUL-padded buffer and the text before the first
			// NUL is used, e.g. "abc" plus padding gives replay/system/best_abc.dat. The name must
			// hold a NUL, since IndexOf returns -1 otherwise and Substring throws.
			int i = filename.IndexOf("\0");
			return "replay/system/best_" + filename.Substring(0, i) + ".dat";
		}
		
		/// <summary>
		/// 最高スコアリプレイを読み込んでアップロードの準備
		/// </summary>
		public void LoadHighScore()
		{
			// Checks run in a fixed order and the first failure decides the mode: missing stat,
			// missing replay, key mismatch, version mismatch, rank rules. An already-sent stat
			// then overrides whichever of these was chosen.
			Form1.DataMode mode;
			// LoadReplayHeader rethrows EndOfStreamException for a short file; that catch must
			// stay ahead of IOException, its base class, or the compiler rejects the order.
			try{
				//状態ファイルが無かった場合
				if(stat_data.is_send == -1){
					mode = DataMode.NO_DATA;
				}else{
					replay_data = LoadReplayHeader(FormatBestFileName(new string(stat_data.best_replay_name)));
					//最高レコードがない場合
					if(replay_data.game_mode == (char)127){
						mode = DataMode.NO_DATA;
					//不正アップロード検知
					}else if(!CheckOriginalKey()){
						mode = DataMode.AUTHER_ERROR;
					// Recorded by another game version
					}else if(new string(replay_data.game_version) != new string(Form1.accept_version)){
						mode = DataMode.VERSION_ERROR;
					//条件外の場合
					}else if(!CheckReplayHeader(replay_data)){
						mode = DataMode.OUT_OF_RANK;
					//それ以外の場合
					}else{
						mode = DataMode.OK;
					}
					//アップロード済みだった場合
					if(stat_data.is_send == 1){
						mode = DataMode.ALREADY_UP;
					}
				}
				
			}catch(EndOfStreamException){
				//データが壊れている
				mode = DataMode.OUT_OF_RANK;
			}catch(IOException exp){
				//ファイルが無い
				mode = DataMode.NO_DATA;
				System.Windows.Forms.MessageBox.Show(exp.Message,"LoadScore");
			}catch(System.Exception exp){
				mode = DataMode.NO_DATA;
				System.Windows.Forms.MessageBox.Show(exp.Message,"LoadScore");
			}
			// Every mode sets the button; OK and ALREADY_UP show the header, the rest show a fixed
			// message.
			if(mode == Form1.DataMode.OK){
				buttonUpload.Enabled = true;
				this.ShowReplayData();
			}else if(mode == Form1.DataMode.OUT_OF_RANK){
				buttonUpload.Enabled = false;
				labelHighScore.Text = "Your data not found.";
			}else if(mode == DataMode.ALREADY_UP){
				buttonUpload.Enabled = false;
				ShowReplayData();
			}else if(mode == DataMode.NO_DATA){
				buttonUpload.Enabled = false;
				labelHighScore.Text = "File not found.";
			}else if(mode == Form1.DataMode.AUTHER_ERROR){
				buttonUpload.Enabled = false;
				labelHighScore.Text = "Failed replay author check.";
			}else if(mode == Form1.DataMode.VERSION_ERROR){
				buttonUpload.Enabled = false;
				labelHighScore.Text = "Ranking version error.";
			}
		}
		/// <summary>
		/// 最高スコアのヘッダデータを中央画面に整形
		/// </summary>
		private void ShowReplayData()
		{
			// The name is a NUL-padded 4-char field, so every NUL is removed.
			string score_name = new string(replay_data.score_name).Replace("\0", "");
			// Slow rate is shown as a percentage of slow_rate_base: 8192 gives 8192/65536*100 =
			// 12.5, printed as "12.50" right-aligned in five columns.
			labelHighScore.Text = "Score Name：" + score_name + "\nScore：" + replay_data.score + "\nLevel：" + replay_data.level + "\nSlow Rate：" + string.Format("{0,5:F}", (double)this.replay_data.slow_rate/Form1.slow_rate_base*100) + "%";
		}
		//コンパイル密約キー
		private bool CheckOriginalKey()
		{
			// The replay must store score XOR orig_key; for score 1000 and orig_key 255 the stored
			// value has to be 791. The int and uint operands are both widened to long before the
			// XOR and the comparison.
			if((replay_data.score ^ orig_key) != replay_data.orig_key){
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// 設定ファイルを読み込んで、各チェックボックスに反映
		/// </summary>
		private void LoadConfig()
		{
			// Starts as changed so a failed read leaves the close prompt on; only a full read
			// clears it at the end.
			this.is_config_changed = true;
			// Buffers are allocated up front so SaveConfig and ToDefaultConfig can index them even
			// when the file is missing.
			this.config_data.config_version = new char[3];
			this.config_data.score_name     = new char[4];
			this.config_data.replay_name     = new char[5][];
			for( int i=0; i<5; i++ ){
				this.config_data.replay_name[i] = new char[16];
			}
			this.config_data.use_pad        = new int[2];
			this.config_data.pad_config     = new int[2][];
			this.config_data.key_config     = new int[2][];

			for( int i=0; i<2; i++ ){
				this.config_data.pad_config[i] = new int[7];
				this.config_data.key_config[i] = new int[7];
			}
			System.IO.FileStream fs = null;
			System.IO.BinaryReader br = null;

			try{
				fs = System.IO.File.OpenRead(config_file);
				// ASCII decoding takes one byte per char, so the char fields use 3, 4 and 16 bytes
				// as in the file.
				br = new System.IO.BinaryReader(fs, System.Text.Encoding.ASCII);
				this.config_data.config_file_version = br.ReadInt32();
				this.config_data.dummy = br.ReadUInt32();
				this.config_data.config_version = br.ReadChars(3);
				// Skips the padding byte after the 3-char version so the next int starts at byte
				// 12.
				br.ReadChar();
				this.config_data.effect_level = br.ReadInt32();
				this.config_data.score_name = br.ReadChars(4);
				this.config_data.high_rank = br.ReadInt32();

				this.config_data.replay_name = new char[5][];
				for( int i=0; i<5; i++ ){
					this.config_data.replay_name[i] = br.ReadChars(16);
				}
				this.config_data.tutorial_count = br.ReadInt32();
				this.config_data.fullscreen = br.ReadInt32();
				this.config_data.show_fps = br.ReadInt32();

				this.config_data.use_pad = new int[2];
				this.config_data.use_pad[0] = br.ReadInt32();
				this.config_data.use_pad[1] = br.ReadInt32();

				this.config_data.pad_config = new int[2][];
				for ( int j=0; j<2; j++ ){
					this.config_data.pad_config[j] = new int[7];
					for ( int i=0; i<7; i++ ){
						this.config_data.pad_config[j][i] = br.ReadInt32();
					}
				}

				this.config_data.key_config = new int[2][];
				for ( int j=0; j<2; j++ ){
					this.config_data.key_config[j] = new int[7];
					for ( int i=0; i<7; i++ ){
						this.config_data.key_config[j][i] = br.ReadInt32();
					}
				}
				this.config_data.show_tutorial = br.ReadInt32();
				this.config_data.play_bgm = br.ReadInt32();
				this.config_data.play_se = br.ReadInt32();
				this.config_data.show_background = br.ReadInt32();
				this.config_data.enable_network = br.ReadInt32();
				this.config_data.bgm_load = br.ReadInt32();
				this.config_data.enable_vsync = br.ReadInt32();
				
				//フルスクリーン表示
				if( this.config_data.fullscreen != 0 ){
					// The Disable boxes are checked when the stored flag is 0, the inverse of the
					// other two; each change fires checkBox_CheckedChanged.
					checkBoxFullscreen.Checked     = true;
				}
				//ランキング取得無効
				if( this.config_data.enable_network == 0 ){
					checkBoxDisableNet.Checked     = true;
				}
				//BGM無効
				if( this.config_data.play_bgm == 0 ){
					checkBoxDisableBGM.Checked     = true;
				}
				//SE無効
				if( this.config_data.play_se == 0 ){
					checkBoxDisableSE.Checked      = true;
				}
				//全BGM読込
				if( this.config_data.bgm_load != 0 ){
					checkBoxLoadBGM.Checked       = true;
				}
				//背景表示
				if( this.config_data.show_background == 0 ){
					checkBoxDisableBG.Checked      = true;
				}
				//垂直同期
				if( this.config_data.enable_vsync == 0 ){
					checkBoxDisableVsync.Checked   = true;
				}

				this.is_config_changed = false;
			}catch(System.IO.FileNotFoundException){
				System.Windows.Forms.MessageBox.Show("Config file not found.", "OnLoadConfig");
			}catch(System.Exception exp){
				System.Windows.Forms.MessageBox.Show(exp.Message, "OnLoadConfig");
			}finally{
				if( fs != null ) fs.Dispose();
				if( br != null ) br.Close();
			}
		}
		
		/// <summary>
		/// 設定ファイルの設定変更内容を上書き
		/// </summary>
		private void SaveConfig()
		{
			System.IO.FileStream fs = null;
			System.IO.BinaryWriter bw = null;

			try{
				fs = System.IO.File.OpenWrite(config_file);
				bw = new BinaryWriter(fs, System.Text.Encoding.ASCII);

				//フルスクリーン表示
				if(this.checkBoxFullscreen.Checked){
					// Checked Disable boxes write 0, while Fullscreen and LoadBGM write 1,
					// mirroring the mapping LoadConfig uses.
					config_data.fullscreen = 1;
				}else{
					config_data.fullscreen = 0;
				}
				//ランキング取得無効
				if(this.checkBoxDisableNet.Checked){
					config_data.enable_network = 0;
				}else{
					config_data.enable_network = 1;
				}
				//BGM無効
				if(this.checkBoxDisableBGM.Checked){
					config_data.play_bgm = 0;
				}else{
					config_data.play_bgm = 1;
				}
				//SE無効
				if(this.checkBoxDisableSE.Checked){
					config_data.play_se = 0;
				}else{
					config_data.play_se = 1;
				}
				//全BGM読込
				if(this.checkBoxLoadBGM.Checked){
					config_data.bgm_load = 1;
				}else{
					config_data.bgm_load = 0;
				}
				//背景表示
				if(this.checkBoxDisableBG.Checked){
					config_data.show_background  = 0;
				}else{
					config_data.show_background  = 1;
				}
				//垂直同期
				if(this.checkBoxDisableVsync.Checked){
					config_data.enable_vsync   = 0;
				}else{
					config_data.enable_vsync   = 1;
				}

				//順番通りに書き込み
				bw.Write(config_data.config_file_version);
				// Written in exactly LoadConfig's read order; config_version is written whole, so
				// it must stay 3 chars, followed by one zero padding byte.
				bw.Write(config_data.dummy);
				bw.Write(config_data.config_version);
				bw.Write((char)0);
				bw.Write(config_data.effect_level);
				bw.Write(config_data.score_name, 0, 4);
				bw.Write(config_data.high_rank);
				for(int i=0; i<5; i++){
					// Each name is written whole, so every entry must be 16 chars to keep the
					// later offsets.
					bw.Write(config_data.replay_name[i]);
				}
				bw.Write(config_data.tutorial_count);
				bw.Write(config_data.fullscreen);
				bw.Write(config_data.show_fps);
				bw.Write(config_data.use_pad[0]);
				bw.Write(config_data.use_pad[1]);
				for(int i=0; i<2; i++){
					for(int j=0; j<7; j++){
						bw.Write(config_data.pad_config[i][j]);
					}
				}
				for(int i=0; i<2; i++){
					for(int j=0; j<7; j++){
						bw.Write(config_data.key_config[i][j]);
					}
				}
				bw.Write(config_data.show_tutorial);
				bw.Write(config_data.play_bgm);
				bw.Write(config_data.play_se);
				bw.Write(config_data.show_background);
				bw.Write(config_data.enable_network);
				bw.Write(config_data.bgm_load);
				bw.Write(config_data.enable_vsync);

				// Flag and button are cleared only after a full write; on an exception they stay
				// set so the close prompt still appears.
				is_config_changed = false;
				buttonSave.Enabled = false;
			}catch(System.Exception exp){
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}finally{
				if( fs != null ) fs.Dispose();
				if( bw != null ) bw.Close();
			}
		}
		private void LoadStat()
		{
			// Preset buffers keep FormatBestFileName and SaveStat working on fixed 16- and 32-char
			// arrays when the file cannot be opened.
			this.stat_data.best_replay_name= new char[16];
			this.stat_data.one_time_pass= new char[32];
			System.IO.FileStream fs = null;
			System.IO.BinaryReader br = null;

			try{
				fs = System.IO.File.OpenRead(stat_file);
				br = new System.IO.BinaryReader(fs, System.Text.Encoding.ASCII);
				
				stat_data.orig_key = br.ReadUInt32();
				// Copied right after it is read, so it is set even if later reads fail.
				orig_key = stat_data.orig_key;
				stat_data.best_score = br.ReadInt32();
				stat_data.best_replay_name = br.ReadChars(16);
				stat_data.max_number = br.ReadInt32();
				stat_data.max_chain = br.ReadInt32();
				stat_data.play_count = br.ReadInt32();
				stat_data.play_time  = br.ReadUInt32();
				stat_data.one_time_pass  = br.ReadChars(32);
				stat_data.is_send = br.ReadInt32();
			}catch(System.IO.FileNotFoundException){
				System.Windows.Forms.MessageBox.Show("Stat file not found.", "OnLoadStat");
				// -1 marks a missing file, which LoadHighScore maps to NO_DATA; other read errors
				// leave is_send as read, or 0.
				stat_data.is_send = -1;
			}catch(System.Exception exp){
				System.Windows.Forms.MessageBox.Show(exp.Message, "OnLoadStat");
			}finally{
				if( fs != null ) fs.Dispose();
				if( br != null ) br.Close();
			}
		}
		private void SaveStat()
		{
			System.IO.FileStream fs = null;
			System.IO.BinaryWriter bw = null;

			try{
				fs = System.IO.File.OpenWrite(stat_file);
				bw = new BinaryWriter(fs, System.Text.Encoding.ASCII);
				
				// Field order and widths must match LoadStat; the char arrays are written with
				// explicit 16 and 32 counts.
				bw.Write(stat_data.orig_key);
				bw.Write(stat_data.best_score);
				bw.Write(stat_data.best_replay_name, 0, 16);
				bw.Write(stat_data.max_number);
				bw.Write(stat_data.max_chain);
				bw.Write(stat_data.play_count);
				bw.Write(stat_data.play_time);
				bw.Write(stat_data.one_time_pass, 0, 32);
				bw.Write(stat_data.is_send);
			}catch(System.Exception exp){
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}finally{
				if( fs != null ) fs.Dispose();
				if( bw != null ) bw.Close();
			}
		}
		/// <summary>
		/// Reads the 44-byte replay header in file order; a short file throws EndOfStreamException,
		/// any other error is shown in a message box and the partly filled header is returned.
		/// </summary>
		private Form1.ReplayData LoadReplayHeader(string file_name)
		{
			Form1.ReplayData rd = new Form1.ReplayData();
			// Preset so a file that fails to open returns a header that LoadHighScore treats as no
			// record and CheckReplayHeader rejects on mode.
			rd.game_mode = (char)127;
			System.IO.FileStream fs = null;
			System.IO.BinaryReader br = null;
			try{
				fs = System.IO.File.OpenRead(file_name);
				br = new System.IO.BinaryReader(fs, System.Text.Encoding.ASCII);
				rd.header = br.ReadChars(4);
				rd.replay_version = br.ReadUInt32();
				rd.score_name = br.ReadChars(4);
				rd.game_mode = br.ReadChar();
				rd.game_version = br.ReadChars(3);
				rd.score = br.ReadInt32();
				rd.seed = br.ReadUInt32();
				rd.orig_key = br.ReadUInt32();
				rd.max_number = br.ReadInt32();
				rd.max_combo = br.ReadInt32();
				rd.level = br.ReadInt32();
				rd.slow_rate = br.ReadInt32();
			}catch(System.IO.EndOfStreamException){
				// A short header is broken data; the callers handle it.
				throw;
			}catch(System.Exception exp){
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}finally{
				if( fs != null ) fs.Dispose();
				if( br != null ) br.Close();
			}
			return rd;
		}
		// ランキングを見る
		private void buttonViewRanking_Click(object sender, System.EventArgs e)
		{
			Form1.OpenRanking();
		}
		
		private void buttonToDefault_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Set default settings. OK?", "", System.Windows.Forms.MessageBoxButtons.YesNo);
			if(result == System.Windows.Forms.DialogResult.Yes){
				ToDefaultConfig();
			}
		}
		/// <summary>
		/// 設定値を初期状態にする
		/// </summary>
		private void ToDefaultConfig()
		{
			// Resets only the gameplay and display fields; config_file_version, dummy,
			// config_version, high_rank, replay names and tutorial_count keep their loaded values.
			// score_name must already be allocated, which LoadConfig ensures.
			this.config_data.effect_level = 256;
			this.config_data.score_name[0]= (char)0;
			this.config_data.fullscreen = 0;
			this.config_data.show_fps = 0;
			this.config_data.use_pad = new int[2];
			this.config_data.use_pad[0] = 0;
			this.config_data.use_pad[1] = 1;
			this.config_data.pad_config = new int[2][];
			for(int i=0; i<2; i++){
				this.config_data.pad_config[i] = new int[7];
				for(int j=0; j<7; j++){
					// Each pad row maps slot j to j, so both rows hold 0 to 6.
					this.config_data.pad_config[i][j] = j;
				}
			}
			this.config_data.key_config = new int[2][];
			this.config_data.key_config[0] = new int[7];
			this.config_data.key_config[0][0] = 200;
			this.config_data.key_config[0][1] = 208;
			this.config_data.key_config[0][2] = 203;
			this.config_data.key_config[0][3] = 205;
			this.config_data.key_config[0][4] = 44;
			this.config_data.key_config[0][5] = 45;
			this.config_data.key_config[0][6] = 46;
			this.config_data.key_config[1] = new int[7];
			this.config_data.key_config[1][0] = 17;
			this.config_data.key_config[1][1] = 31;
			this.config_data.key_config[1][2] = 30;
			this.config_data.key_config[1][3] = 32;
			this.config_data.key_config[1][4] = 36;
			this.config_data.key_config[1][5] = 37;
			this.config_data.key_config[1][6] = 38;
			this.config_data.show_tutorial = 0;
			this.config_data.play_bgm = 1;
			this.config_data.play_se = 1;
			this.config_data.show_background = 1;
			this.config_data.bgm_load = 0;
			this.config_data.enable_network = 1;
			this.config_data.enable_vsync = 1;
			//背景表示
			checkBoxDisableBG.Checked      = false;
			//BGM有効
			checkBoxDisableBGM.Checked     = false;
			//ランキング取得有効
			checkBoxDisableNet.Checked     = false;
			//SE有効
			checkBoxDisableSE.Checked      = false;
			//ウィンドウ表示
			checkBoxFullscreen.Checked     = false;
			//全BGM読込
			checkBoxLoadBGM.Checked        = false;
			//垂直同期
			checkBoxDisableVsync.Checked  = false;
			
			// Setting Checked to a different value fires checkBox_CheckedChanged and enables Save;
			// this flag is set as well, so closing asks to save even when no box changed.
			this.is_config_changed = true;
		}
		// 設定を保存する
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			this.SaveConfig();
		}
		/// <summary>
		/// Shared handler for every config checkbox.
		/// </summary>
		private void checkBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.is_config_changed = true;
			buttonSave.Enabled = true;
		}
		private void Form1_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Yes saves then closes, No closes without saving, Cancel keeps the form open; nothing
			// is asked when no change is pending.
			if(this.is_config_changed){
				System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Save settings change?", "", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
				if(result == System.Windows.Forms.DialogResult.Yes){
					SaveConfig();
				}else if(result == System.Windows.Forms.DialogResult.Cancel){
					e.Cancel = true;
				}
			}
		}
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.labelHighScore = new System.Windows.Forms.Label();
			this.buttonUpload = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.buttonViewRanking = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.checkBoxDisableVsync = new System.Windows.Forms.CheckBox();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonToDefault = new System.Windows.Forms.Button();
			this.checkBoxDisableSE = new System.Windows.Forms.CheckBox();
			this.checkBoxDisableBGM = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBoxDisableNet = new System.Windows.Forms.CheckBox();
			this.checkBoxDisableBG = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.checkBoxLoadBGM = new System.Windows.Forms.CheckBox();
			this.checkBoxFullscreen = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.labelHighScore);
			this.groupBox1.Controls.Add(this.buttonUpload);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(270, 84);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Regist high score";
			// 
			// labelHighScore
			// 
			this.labelHighScore.Location = new System.Drawing.Point(6, 15);
			this.labelHighScore.Name = "labelHighScore";
			this.labelHighScore.Size = new System.Drawing.Size(151, 63);
			this.labelHighScore.TabIndex = 1;
			this.labelHighScore.Text = "Now Loading";
			this.labelHighScore.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// buttonUpload
			// 
			this.buttonUpload.Location = new System.Drawing.Point(168, 48);
			this.buttonUpload.Name = "buttonUpload";
			this.buttonUpload.Size = new System.Drawing.Size(96, 30);
			this.buttonUpload.TabIndex = 0;
			this.buttonUpload.Text = "Upload";
			this.buttonUpload.UseVisualStyleBackColor = true;
			this.buttonUpload.Click += new System.EventHandler(this.buttonUpload_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.buttonViewRanking);
			this.groupBox2.Location = new System.Drawing.Point(12, 102);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(270, 49);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "View ranking";
			// 
			// buttonViewRanking
			// 
			this.buttonViewRanking.Location = new System.Drawing.Point(96, 13);
			this.buttonViewRanking.Name = "buttonViewRanking";
			this.buttonViewRanking.Size = new System.Drawing.Size(168, 30);
			this.buttonViewRanking.TabIndex = 0;
			this.buttonViewRanking.Text = "View ranking by web browser";
			this.buttonViewRanking.UseVisualStyleBackColor = true;
			this.buttonViewRanking.Click += new System.EventHandler(this.buttonViewRanking_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Controls.Add(this.checkBoxDisableVsync);
			this.groupBox3.Controls.Add(this.buttonSave);
			this.groupBox3.Controls.Add(this.buttonToDefault);
			this.groupBox3.Controls.Add(this.checkBoxDisableSE);
			this.groupBox3.Controls.Add(this.checkBoxDisableBGM);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.checkBoxDisableNet);
			this.groupBox3.Controls.Add(this.checkBoxDisableBG);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.checkBoxLoadBGM);
			this.groupBox3.Controls.Add(this.checkBoxFullscreen);
			this.groupBox3.Location = new System.Drawing.Point(12, 157);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(270, 257);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Configure";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 193);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(202, 12);
			this.label4.TabIndex = 11;
			this.label4.Text = "If the game speed is unusual, check it.";
			// 
			// checkBoxDisableVsync
			// 
			this.checkBoxDisableVsync.AutoSize = true;
			this.checkBoxDisableVsync.Location = new System.Drawing.Point(6, 174);
			this.checkBoxDisableVsync.Name = "checkBoxDisableVsync";
			this.checkBoxDisableVsync.Size = new System.Drawing.Size(184, 16);
			this.checkBoxDisableVsync.TabIndex = 10;
			this.checkBoxDisableVsync.Text = "Force set frame rate to 60/sec";
			this.checkBoxDisableVsync.UseVisualStyleBackColor = true;
			this.checkBoxDisableVsync.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(163, 228);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(101, 23);
			this.buttonSave.TabIndex = 9;
			this.buttonSave.Text = "Save changes";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonToDefault
			// 
			this.buttonToDefault.Location = new System.Drawing.Point(6, 228);
			this.buttonToDefault.Name = "buttonToDefault";
			this.buttonToDefault.Size = new System.Drawing.Size(135, 23);
			this.buttonToDefault.TabIndex = 8;
			this.buttonToDefault.Text = "Back to default";
			this.buttonToDefault.UseVisualStyleBackColor = true;
			this.buttonToDefault.Click += new System.EventHandler(this.buttonToDefault_Click);
			// 
			// checkBoxDisableSE
			// 
			this.checkBoxDisableSE.AutoSize = true;
			this.checkBoxDisableSE.Location = new System.Drawing.Point(6, 84);
			this.checkBoxDisableSE.Name = "checkBoxDisableSE";
			this.checkBoxDisableSE.Size = new System.Drawing.Size(67, 16);
			this.checkBoxDisableSE.TabIndex = 7;
			this.checkBoxDisableSE.Text = "Mute SE";
			this.checkBoxDisableSE.UseVisualStyleBackColor = true;
			this.checkBoxDisableSE.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// checkBoxDisableBGM
			// 
			this.checkBoxDisableBGM.AutoSize = true;
			this.checkBoxDisableBGM.Location = new System.Drawing.Point(6, 62);
			this.checkBoxDisableBGM.Name = "checkBoxDisableBGM";
			this.checkBoxDisableBGM.Size = new System.Drawing.Size(78, 16);
			this.checkBoxDisableBGM.TabIndex = 6;
			this.checkBoxDisableBGM.Text = "Mute BGM";
			this.checkBoxDisableBGM.UseVisualStyleBackColor = true;
			this.checkBoxDisableBGM.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 159);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(263, 12);
			this.label3.TabIndex = 5;
			this.label3.Text = "If the game slow down at the BG change, check it.";
			// 
			// checkBoxDisableNet
			// 
			this.checkBoxDisableNet.AutoSize = true;
			this.checkBoxDisableNet.Location = new System.Drawing.Point(6, 40);
			this.checkBoxDisableNet.Name = "checkBoxDisableNet";
			this.checkBoxDisableNet.Size = new System.Drawing.Size(180, 16);
			this.checkBoxDisableNet.TabIndex = 4;
			this.checkBoxDisableNet.Text = "Disable auto ranking download";
			this.checkBoxDisableNet.UseVisualStyleBackColor = true;
			this.checkBoxDisableNet.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// checkBoxDisableBG
			// 
			this.checkBoxDisableBG.AutoSize = true;
			this.checkBoxDisableBG.Location = new System.Drawing.Point(6, 140);
			this.checkBoxDisableBG.Name = "checkBoxDisableBG";
			this.checkBoxDisableBG.Size = new System.Drawing.Size(82, 16);
			this.checkBoxDisableBG.TabIndex = 3;
			this.checkBoxDisableBG.Text = "Disable BG";
			this.checkBoxDisableBG.UseVisualStyleBackColor = true;
			this.checkBoxDisableBG.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 125);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(202, 12);
			this.label2.TabIndex = 2;
			this.label2.Text = "If the BGM dosen\'t work well, check it.";
			// 
			// checkBoxLoadBGM
			// 
			this.checkBoxLoadBGM.AutoSize = true;
			this.checkBoxLoadBGM.Location = new System.Drawing.Point(6, 106);
			this.checkBoxLoadBGM.Name = "checkBoxLoadBGM";
			this.checkBoxLoadBGM.Size = new System.Drawing.Size(132, 16);
			this.checkBoxLoadBGM.TabIndex = 1;
			this.checkBoxLoadBGM.Text = "Load all BGM at first";
			this.checkBoxLoadBGM.UseVisualStyleBackColor = true;
			this.checkBoxLoadBGM.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// checkBoxFullscreen
			// 
			this.checkBoxFullscreen.AutoSize = true;
			this.checkBoxFullscreen.Location = new System.Drawing.Point(6, 18);
			this.checkBoxFullscreen.Name = "checkBoxFullscreen";
			this.checkBoxFullscreen.Size = new System.Drawing.Size(105, 16);
			this.checkBoxFullscreen.TabIndex = 0;
			this.checkBoxFullscreen.Text = "Show fullscreen";
			this.checkBoxFullscreen.UseVisualStyleBackColor = true;
			this.checkBoxFullscreen.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(294, 426);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "BLOCKSUM Tool";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
