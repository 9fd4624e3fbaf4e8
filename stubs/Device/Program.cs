// Plain stand-in for the phone: a console device shell. It starts the VK/Last.fm stand-in server in this
// process, launches GARRITIX's MainLauncher activity on the Android stand-in and lets a person use the
// app by commands read from standard input, one a line, printing the screen after each.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Device;
using Android.Media;
using VkServer;

static class Program
{
	const string Usage = "usage: Device [--data DIR] [--user ID]";
	const string Help = "commands: screen | tap ID | item ID N | type ID TEXT | submit ID | dialog positive|negative|neutral [TEXT] | menu TITLE"
		+ " | seek ID SECONDS | page ID N | back | home | launch [URI] | network on|off | focus gain|loss|transient|duck"
		+ " | server refuse on|off | server newip | server slow MS | wait MS | quit";

	static VkStandInServer server;
	static TextWriter shell;
	static Assembly app;

	static int Main(string[] args)
	{
		string data = "device-data";
		long? user = null;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else if (args[i] == "--user" && i + 1 < args.Length && long.TryParse(args[i + 1], out long u)) { user = u; i++; }
			else { Console.Error.WriteLine(Usage); return 2; }
		}
		// Before any type of the app or its core is touched: they read these once.
		data = Path.GetFullPath(data);
		Directory.CreateDirectory(Path.Combine(data, "Documents"));
		Environment.SetEnvironmentVariable("HOME", data);
		server = VkStandInServer.Start(user);
		server.SetEnvironment();
		shell = Console.Out;
		// App output written through Console is appended to logcat.txt in the data folder, one
		// writer shared safely across threads, while the shell keeps the real standard output for
		// screens and replies; on a phone, Console output goes to the system log (logcat) instead.
		Console.SetOut(TextWriter.Synchronized(new StreamWriter(Path.Combine(data, "logcat.txt"), true) { AutoFlush = true }));
		try { Run(); }
		finally { server.Dispose(); }
		return 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static void Run()
	{
		app = typeof(GARRITIX.Android.Activities.SplashActivity).Assembly;
		Phone.Launch(app);
		Show();
		string line;
		while ((line = Console.In.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			shell.WriteLine("> " + line);
			if (line == "quit") break;
			try {
				var said = Do(line);
				if (said != null) shell.WriteLine("! " + said);
			} catch (Exception e) when (e is DeviceException || e is FormatException || e is OverflowException || e is ArgumentException || e is TimeoutException) {
				shell.WriteLine("! " + e.Message);
			}
			Show();
		}
	}

	static void Show()
	{
		Phone.RunUntilIdle(3000);
		shell.Write(Phone.Render());
		shell.Flush();
	}

	static string Next(ref string s)
	{
		s = s.TrimStart();
		int i = s.IndexOf(' ');
		var w = i < 0 ? s : s.Substring(0, i);
		s = i < 0 ? "" : s.Substring(i + 1);
		return w;
	}

	static bool OnOff(string w) { return w == "on" ? true : w == "off" ? false : throw new FormatException("on or off, not \"" + w + "\""); }

	/// <summary>Runs one command on the phone; what it has to say (null if nothing).</summary>
	static string Do(string line)
	{
		var rest = line;
		var cmd = Next(ref rest);
		switch (cmd) {
		case "screen": return null;
		case "tap": { var id = Next(ref rest); return Phone.Tap(id) ? null : id + " is disabled or nothing listens to it"; }
		case "item": { var id = Next(ref rest); Phone.PickRow(id, int.Parse(Next(ref rest))); return null; }
		case "type": { var id = Next(ref rest); Phone.Type(id, rest); return null; }
		case "submit": Phone.Submit(Next(ref rest)); return null;
		case "dialog": { var b = Next(ref rest); Phone.PressDialog(b, rest.Length > 0 ? rest : null); return null; }
		case "menu": Phone.PickMenu(rest.Trim()); return null;
		case "seek": { var id = Next(ref rest); Phone.Seek(id, int.Parse(Next(ref rest))); return null; }
		case "page": { var id = Next(ref rest); Phone.Swipe(id, int.Parse(Next(ref rest))); return null; }
		case "back": Phone.Back(); return null;
		case "home": Phone.Home(); return null;
		case "launch": Phone.Launch(app, rest.Trim().Length > 0 ? rest.Trim() : null); return null;
		case "network": Phone.Online = OnOff(Next(ref rest)); return null;
		case "focus":
			switch (Next(ref rest)) {
			case "gain": Phone.AudioFocus(AudioFocus.Gain); return null;
			case "loss": Phone.AudioFocus(AudioFocus.Loss); return null;
			case "transient": Phone.AudioFocus(AudioFocus.LossTransient); return null;
			case "duck": Phone.AudioFocus(AudioFocus.LossTransientCanDuck); return null;
			default: return "focus gain|loss|transient|duck";
			}
		case "server":
			switch (Next(ref rest)) {
			case "refuse": server.RefuseSignIn = OnOff(Next(ref rest)); return null;
			case "newip": server.ClientAddressChanged(); return null;
			case "slow": server.Latency = int.Parse(Next(ref rest)); return null;
			default: return "server refuse on|off | server newip | server slow MS";
			}
		case "wait": Phone.Run(int.Parse(Next(ref rest))); return null;
		default: return "unknown command \"" + cmd + "\"; " + Help;
		}
	}
}
