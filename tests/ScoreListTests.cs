/*
 * Checks how ScoreList builds ranked entries from string rows, appends entries with trimming,
 * looks players up by name and writes them out as XML.
 */
using System;
using System.Collections.Generic;
using Xunit;

// The engine's state is static: tests don't run in parallel.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class ScoreListTests
{
	/// <summary>
	/// A null score or gamesplayed leaves that key out, so the constructor's handling of missing
	/// fields can be tested.
	/// </summary>
	static Dictionary<string, string> Row (string name, string score, string gamesplayed = null)
	{
		Dictionary<string, string> row = new Dictionary<string, string> { { "name", name }, { "playedwhen", "today" } };
		if (score != null) {
			row ["score"] = score;
		}
		if (gamesplayed != null) {
			row ["gamesplayed"] = gamesplayed;
		}
		return row;
	}

	[Fact]
	public void FillRanksTrimsFindsAndWritesXml ()
	{
		// Di has the top score yet is expected to be absent; gamesplayed "x" and a missing
		// gamesplayed both come out as 0, and a row with no score throws.
		ScoreList list = new ScoreList (new[] { Row ("Al", "10", "x"), Row ("Bo", "30", "4"), Row ("Cy", "20"), Row ("Di", "99") }, 3);
		Assert.Equal (new[] { "Bo", "Cy", "Al" }, list.ConvertAll (e => e.playerName));
		Assert.Equal (new[] { 4, 0, 0 }, list.ConvertAll (e => e.gamesPlayed));
		Assert.Throws<ArgumentException> (() => new ScoreList (new[] { Row ("Ed", null) }, 3));

		ScoreEntry al = new ScoreEntry ("Al");
		al.score = 50;
		list.AppendCopyAndTrim (al);
		Assert.Equal (new[] { "Al", "Bo", "Cy", "Al" }, list.ConvertAll (e => e.playerName));
		// Al with 50 ranks first and the older Al stays at index 3, so names can repeat; IndexOf
		// returns the first match and -1 when there is none.
		Assert.Equal (0, list.IndexOf ("Al"));
		Assert.Equal (3, list.LastIndexOf ("Al"));
		Assert.Equal (-1, list.IndexOf ("Zed"));
		Assert.Contains ("\t<top baserank=\"1\">\n\t\t<player name=\"Al\" score=\"50\" gamesplayed=\"0\" playedwhen=\"\"/>\n\t\t<player name=\"Bo\" score=\"30\" gamesplayed=\"4\" playedwhen=\"today\"/>", list.ToXML ("top"));

		ScoreList full = new ScoreList (ScoreList.ScoreListLength);
		for (int i = 0; i <= ScoreList.ScoreListLength; i++) {
			full.AppendCopyAndTrim (al);
		}
		Assert.Equal (ScoreList.ScoreListLength, full.Count);
		// With the list full of score-50 copies, an entry with no score set is not kept.
		full.AppendCopyAndTrim (new ScoreEntry ("Lo"));
		Assert.Equal (-1, full.IndexOf ("Lo"));
	}
}
