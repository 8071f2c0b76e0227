using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace Tests
{
	/// <summary>
	/// Answers the modal windows that open while an action runs, as a user would: one answer a
	/// window, in the order they open. A window with no answer left is cancelled and fails the test.
	/// </summary>
	static class Modal
	{
		public static void Run(Action action, params Action<Form>[] answers)
		{
			Queue queue = new Queue(answers);
			ArrayList seen = new ArrayList();
			ArrayList unexpected = new ArrayList();
			ArrayList failures = new ArrayList();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					if (!f.Modal || !f.Visible || seen.Contains(f)) continue;
					seen.Add(f);
					if (queue.Count == 0)
					{
						unexpected.Add(f.Text + ": " + MessageText(f));
						f.DialogResult = DialogResult.Cancel;
						continue;
					}
					// Answered outside the tick, so that a window it opens gets its own tick; a
					// failure closes the window and is thrown when the action returns.
					Action<Form> answer = (Action<Form>)queue.Dequeue();
					f.BeginInvoke((Action)delegate
					{
						try { answer(f); }
						catch (Exception ex) { failures.Add(ex); f.DialogResult = DialogResult.Cancel; }
					});
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Dispose(); }
			if (failures.Count > 0) throw (Exception)failures[0];
			Assert.IsEmpty(unexpected, "unexpected windows");
			Assert.AreEqual(0, queue.Count, "windows that did not open");
		}

		/// <summary>The message of a message box.</summary>
		public static string MessageText(Form box)
		{
			FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return field == null ? null : (string)field.GetValue(box);
		}

		/// <summary>Answers a message box, keeping its message in the list given.</summary>
		public static Action<Form> Answer(DialogResult result, IList messages)
		{
			return delegate(Form box)
			{
				if (messages != null) messages.Add(MessageText(box));
				box.DialogResult = result;
			};
		}

		public static T Get<T>(object owner, string name)
		{
			Type type = owner.GetType();
			FieldInfo field = null;
			for (; field == null && type != null; type = type.BaseType)
				field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			return (T)field.GetValue(owner);
		}

		public static void Click(object owner, string button)
		{
			Get<Button>(owner, button).PerformClick();
		}
	}
}
