using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>The player's scene and commands, driven from a test.</summary>
public class Play
{
	public readonly Game Game;
	public readonly Commands Commands;
	public readonly StringWriter Output = new StringWriter();

	public Play(string name = null, string prefs = null, bool ar = false)
	{
		Game = Scene.Build(new PlayerOptions { AR = ar, Name = name, Prefs = prefs ?? Directory.CreateTempSubdirectory().FullName });
		EngineLoop.RethrowExceptions = true;
		Commands = new Commands(Game, Output);
	}

	public Match Match => Game.CurrentMatch;

	public Play Run(params string[] lines)
	{
		foreach (string line in lines) Commands.Run(line);
		return this;
	}

	/// <summary>The living tank of the other side nearest the active tank.</summary>
	public Tank NearestEnemy()
	{
		Tank active = Match.ActiveTank;
		return Match.tanks.Where(t => t.playerOwned != active.playerOwned && !t.dead && t.gameObject.activeInHierarchy)
			.OrderBy(t => ((Vector3)t.position - (Vector3)active.position).sqrMagnitude).First();
	}

	/// <summary>Launches the active tank at the nearest living tank of the other side, as a drag on the screen.</summary>
	public Tank Launch()
	{
		Tank active = Match.ActiveTank, target = NearestEnemy();
		Camera cam = Game.WorldCamera;
		Vector3 a = cam.WorldToScreenPoint(active.transform.position), b = cam.WorldToScreenPoint(target.transform.position);
		Vector2 away = -((Vector2)(b - a)).normalized * 400f;
		Run($"drag 960 540 {960 + away.x:0} {540 + away.y:0}", "wait 7");
		return target;
	}

	public static string Positions(Match match) =>
		string.Join(" ", match.tanks.Select(t => $"{t.id}:{t.position.x.RawValue},{t.position.z.RawValue}"));

	/// <summary>What the action writes to standard output (Debug.Log goes there).</summary>
	public static string Log(Action action)
	{
		TextWriter old = Console.Out;
		var text = new StringWriter();
		Console.SetOut(text);
		try { action(); }
		finally { Console.SetOut(old); }
		return text.ToString();
	}
}
