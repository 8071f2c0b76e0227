// Stand-in for the maker's GlueWLib library, which cannot be had: only the members that
// RegexDesigner and Red.exe call, written from their callers. The maker's key check cannot be
// had either, so this stand-in refuses every key: only the trial can be in force.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GlueWLib
{
	/// <summary>
	/// The licence: a registered key, or else a trial that starts at first use.
	/// </summary>
	public class Register
	{
		/// <summary>{0} is the number of days left, {1} the length of the trial in days.</summary>
		public static string NotRegisteredMessage;
		public static string ExpiredMessage;
		public static TimeSpan TrialExpireIn;
		public static MenuItem MenuHelp;

		private static TimeSpan _noticeWithin;
		private static bool _trialAllowed;

		private const string FirstUseValue = "FirstUse";

		/// <summary>
		/// Allows the trial; within the given span of its end, IsRegisteredOrTrial tells the days
		/// left.
		/// </summary>
		public static void AllowTrial(TimeSpan noticeWithin)
		{
			_trialAllowed = true;
			_noticeWithin = noticeWithin;
		}

		/// <summary>No key is ever accepted by this stand-in.</summary>
		private static bool IsRegistered
		{
			get { return false; }
		}

		/// <summary>
		/// The user's key that keeps the first-use date of the main assembly's trial.
		/// </summary>
		private static string TrialKeyName
		{
			get { return @"Software\GlueWLib\" + Application2.MainAssembly.GetName().Name; }
		}

		/// <summary>
		/// Days left in the trial, 0 once it is over; the first call stores the first-use date.
		/// </summary>
		private static int TrialDaysLeft
		{
			get
			{
				if (!_trialAllowed) return 0;
				DateTime now = DateTime.UtcNow;
				DateTime firstUse;
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKeyName))
				{
					string stored = key.GetValue(FirstUseValue) as string;
					if (stored == null)
					{
						key.SetValue(FirstUseValue, now.ToString("o", CultureInfo.InvariantCulture));
						firstUse = now;
					}
					else if (!DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out firstUse) || firstUse > now)
					{
						return 0;
					}
				}
				double left = (firstUse + TrialExpireIn - now).TotalDays;
				return left <= 0 ? 0 : (int)Math.Ceiling(left);
			}
		}

		public static void CheckRegisteredOrTrial()
		{
			if (!IsRegistered && TrialDaysLeft == 0)
			{
				throw new ApplicationException(ExpiredMessage);
			}
		}

		public static bool IsRegisteredOrTrial(IWin32Window owner)
		{
			if (IsRegistered) return true;
			int left = TrialDaysLeft;
			if (left == 0)
			{
				MessageBox.Show(owner, ExpiredMessage, Application2.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			if (TimeSpan.FromDays(left) <= _noticeWithin)
			{
				MessageBox.Show(owner, string.Format(NotRegisteredMessage, left, (int)TrialExpireIn.TotalDays), Application2.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			return true;
		}

		/// <summary>
		/// Appends the Help menu (about box and licence registration) to the main menu.
		/// </summary>
		public static void AddHelpMenuItems(MainMenu menu, bool fHideRegistration)
		{
			MenuHelp = new MenuItem("ヘルプ(&H)");
			MenuHelp.MenuItems.Add(new MenuItem("バージョン情報(&A)...", new EventHandler(OnAbout)));
			if (!fHideRegistration)
			{
				MenuHelp.MenuItems.Add(new MenuItem("-"));
				MenuHelp.MenuItems.Add(new MenuItem("ライセンスの登録(&R)...", new EventHandler(OnRegister)));
			}
			menu.MenuItems.Add(MenuHelp);
		}

		private static void OnAbout(object sender, EventArgs e)
		{
			string state;
			int left = TrialDaysLeft;
			if (IsRegistered) state = "登録済み";
			else if (left > 0) state = string.Format("未登録（体験版の残り {0} 日）", left);
			else state = "未登録（体験版のご利用期限を過ぎました）";
			MessageBox.Show(BusyState.DefaultOwner, string.Format("{0}\r\nバージョン {1}\r\n\r\n{2}", Application2.Title, Application2.ProductVersion, state),
				"バージョン情報", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private static void OnRegister(object sender, EventArgs e)
		{
			using (RegisterForm dlg = new RegisterForm())
			{
				dlg.ShowDialog(BusyState.DefaultOwner);
			}
		}
	}

	/// <summary>
	/// The licence-registration dialog: a key is typed in and checked; this stand-in refuses all.
	/// </summary>
	internal class RegisterForm : DialogBase
	{
		private Label label1;
		private TextBox txtKey;
		private Label label2;
		private TextBox txtOfflineKey;

		public RegisterForm()
		{
			label1 = new Label();
			label1.Location = new Point(8, 8);
			label1.Size = new Size(272, 16);
			label1.Text = "ライセンス キー(&K) :";
			txtKey = new TextBox();
			txtKey.Name = "txtKey";
			txtKey.Location = new Point(8, 24);
			txtKey.Size = new Size(272, 19);
			label2 = new Label();
			label2.Location = new Point(8, 52);
			label2.Size = new Size(272, 16);
			label2.Text = "オフライン キー(&O) :";
			txtOfflineKey = new TextBox();
			txtOfflineKey.Location = new Point(8, 68);
			txtOfflineKey.Size = new Size(272, 19);
			label2.Visible = txtOfflineKey.Visible = OfflineKey.AllowOfflineKey;
			bOK.Location = new Point(122, 100);
			bOK.Visible = true;
			bCancel.Location = new Point(210, 100);
			bCancel.Visible = true;
			ClientSize = new Size(290, 131);
			Controls.AddRange(new Control[] {label1, txtKey, label2, txtOfflineKey, bOK, bCancel});
			Text = "ライセンスの登録";
			Closing += new CancelEventHandler(OnClosing);
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (DialogResult != DialogResult.OK) return;
			MessageBox.Show(this, "ライセンス キーが正しくありません。", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			e.Cancel = true;
		}
	}
}
