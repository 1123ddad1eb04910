using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Mono's Windows Forms crashes the test host when two test classes show forms on two threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quatezo.Tests
{
	// A demo form (Saml2Demo or Saml1Demo) shown under Xvfb with its shipped Data folder, a private settings store (XDG_CONFIG_HOME)
	// and a temporary folder; its click handlers are called as a click would call them.
	internal class DemoForm<TForm> : IDisposable where TForm : Form, new()
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "s2m-" + Guid.NewGuid().ToString("N"))).FullName;
		public readonly List<string> Errors = new List<string>();
		private Form _form;

		public DemoForm()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
			Restart();
		}

		// A new start: the form is closed (saving its settings) and made again, reading the settings store anew.
		public void Restart()
		{
			_form?.Close();
			typeof(TForm).Assembly.GetType("Util").GetField("_properties", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			_form = new TForm();
			_form.Show();
		}

		public T Get<T>(string field) => (T)typeof(TForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);

		public void Set(string textBox, string text) => Get<TextBox>(textBox).Text = text;

		// Calls the handler and returns the output box; the text of each error box it opens goes to Errors.
		public string Run(string handler)
		{
			var timer = new Timer { Interval = 300 };
			timer.Tick += (s, e) =>
			{
				var open = new List<Form>();
				foreach (Form f in Application.OpenForms)
					open.Add(f);
				foreach (Form f in open)
					if (f != _form) { Errors.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f)); f.Close(); }
			};
			timer.Start();
			typeof(TForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] { null, EventArgs.Empty });
			timer.Stop();
			return Get<RichTextBox>("txtOutput").Text;
		}

		public string Write(string name, string xml)
		{
			string file = Path.Combine(Dir, name);
			File.WriteAllText(file, xml);
			return file;
		}

		public static XmlElement Load(string file, bool preserveWhitespace = true)
		{
			var document = new XmlDocument { PreserveWhitespace = preserveWhitespace, XmlResolver = null };
			document.Load(file);
			return document.DocumentElement;
		}

		public void Dispose()
		{
			_form.Dispose();
			Directory.Delete(Dir, true);
		}
	}

	internal sealed class Saml2DemoForm : DemoForm<Saml2Demo.Saml2Demo>
	{
	}
}
