using System;


/// <summary>
/// One player's result; the default comparison puts the higher score first.
/// </summary>
public class ScoreEntry : IComparable<ScoreEntry>
{
	public string playerName;
	public int score = 0;
	public int gamesPlayed = 0;
	public string playedWhen = "";
	
	public ScoreEntry (string name)
	{
		playerName = name;
	}
	
	public ScoreEntry (ScoreEntry original)
	{
		playerName = original.playerName;
		score = original.score;
		gamesPlayed = original.gamesPlayed;
		playedWhen = original.playedWhen;
	}
	
	public int CompareTo (ScoreEntry other)
	{
		return other.score.CompareTo (score);
	}
}
