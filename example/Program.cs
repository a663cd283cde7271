// The start: loads the main scene as Unity does at launch, then reads taps and time on standard input, one a line:
// "ComponentType.Method [args]" calls that public method on the live component ("ComponentType@object.Method" on the one on
// that object; where the method's last parameter is a string, the rest of the line, possibly empty, is that one argument), "show Screen/Panel"
// shows a panel of the main UI as a button does, "pause" / "resume" leave the app and come back (OnApplicationPause), "wait SECONDS" runs
// frames, "quit" ends; lines starting with # are skipped.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	public static void Main(string[] args)
	{
		GameState.OnGameScreenChanged += screen => Debug.Log("[Screen] " + screen);
		SceneBuilder.Start();
		PlayerLoop.Frame();
		string line;
		while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (line == "quit") break;
			Run(line);
		}
		PlayerLoop.Quit();
	}

	// Runs one command, then one frame (wait runs its frames).
	public static void Run(string line)
	{
		string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words[0] == "wait")
		{
			PlayerLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			return;
		}
		try
		{
			if (words[0] == "pause" || words[0] == "resume") PlayerLoop.Pause(words[0] == "pause");
			else Tap(words[0], line.Substring(words[0].Length));
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException);
		}
		catch (Exception e)
		{
			Console.WriteLine("? " + e.Message);
		}
		PlayerLoop.Frame();
	}

	static void Tap(string command, string rest)
	{
		string[] args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (command == "show")
		{
			// A button whose click shows a panel of the main UI (GameObject.SetActive(true)), e.g. "show MainMenuScreen/AgainstFriendsScreen".
			Transform panel = GameObject.Find("MainUI").transform.Find(args[0]);
			if (panel == null) throw new ArgumentException("no panel " + args[0]);
			panel.gameObject.SetActive(true);
			return;
		}
		int dot = command.LastIndexOf('.');
		// "Type@object.Method" taps the component on the object of that name, where several are live (e.g. the earn-points packages).
		string[] names = command.Substring(0, dot).Split('@');
		Type type = typeof(GameState).Assembly.GetType(names[0]);
		if (type == null) throw new ArgumentException("no component " + names[0]);
		MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.Where(m => m.Name == command.Substring(dot + 1)).ToArray();
		MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length);
		// Else a text (the last parameter a string) takes the rest of the line, possibly empty, as a text field hands it over.
		MethodInfo text = methods.FirstOrDefault(m => m.GetParameters().Length > 0 && m.GetParameters().Length - 1 <= args.Length
			&& m.GetParameters().Last().ParameterType == typeof(string));
		if (method == null && text != null)
		{
			method = text;
			int count = text.GetParameters().Length - 1;
			string[] head = rest.TrimStart().Split(new[] { ' ' }, count + 1);
			args = head.Take(count).Concat(new[] { count < head.Length ? head[count] : "" }).ToArray();
		}
		if (method == null) throw new ArgumentException("no public method " + command + " with " + args.Length + " arguments");
		Object target = null;
		if (!method.IsStatic)
		{
			Object[] live = Object.FindObjectsOfType(type);
			target = live.FirstOrDefault(o => names.Length == 1 || o.name == names[1]);
			if (target == null) throw new ArgumentException("no active " + type.Name);
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] values = new object[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			Type p = parameters[i].ParameterType;
			values[i] = p.IsEnum ? Enum.Parse(p, args[i]) : System.Convert.ChangeType(args[i], p, CultureInfo.InvariantCulture);
		}
		method.Invoke(target, values);
	}
}
