// The start: loads the main scene as Unity does at launch, then reads taps and time on standard input, one a line:
// "ComponentType.Method [args]" calls that public method on the live component ("ComponentType@object.Method" on the one on
// that object), "show Screen/Panel" shows a panel of the main UI as a button does, "wait SECONDS" runs frames, "quit" ends; lines starting with # are skipped.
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
			Tap(words[0], words.Skip(1).ToArray());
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

	static void Tap(string command, string[] args)
	{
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
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.FirstOrDefault(m => m.Name == command.Substring(dot + 1) && m.GetParameters().Length == args.Length);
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
