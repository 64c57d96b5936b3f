/*
 * Keeps a size-limited list of score entries and writes it out as an XML fragment. The list can be
 * built from an array of string dictionaries or by appending copies of single entries. The limit
 * passed to the constructor caps how many entries Fill parses and how far IndexOf searches. The
 * append methods trim against the fixed ScoreListLength of 50 instead. After each change the list
 * re-sorts with ScoreEntry's own comparison, and baseRank is written as the rank of the first
 * entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;


public class ScoreList : List<ScoreEntry>
{
	public const int ScoreListLength = 50;
	private int maxCount;
	public int baseRank = 1;
	
	public ScoreList (int limit)
	{
		// The limit is stored in maxCount before the check, and any limit below 1 throws.
		if ((maxCount = limit) < 1) {
			throw new ArgumentException ("ScoreList cannot be zero sized", "original");
		}
	}
	
	public ScoreList (Dictionary<String, String>[] src, int limit)
	{
		if ((maxCount = limit) < 1) {
			throw new ArgumentException ("ScoreList cannot be zero sized", "original");
		}
		Fill (src);
	}
	
	public void Fill (Dictionary<String, String>[] src)
	{
		if (src != null) {
			// Parsing stops at maxCount even if src holds more; with a limit of 10 and 25
			// dictionaries, only the first 10 are read.
			for (int i = 0; i < src.Length && i < maxCount; i++) {
				try
				{
					ScoreEntry se = new ScoreEntry (src [i] ["name"]);
					// A missing "name" or "score" key or an unparsable score lands in the outer
					// catch and is rethrown as ArgumentException; entries added before it stay in
					// the list.
					se.score = int.Parse (src [i] ["score"], CultureInfo.InvariantCulture);
					try {
						// A missing "gamesplayed" key throws inside this inner try and is caught,
						// so the count falls back to 0 and the entry is kept.
						if (!int.TryParse (src [i] ["gamesplayed"], NumberStyles.Any, CultureInfo.InvariantCulture, out se.gamesPlayed)) {
							se.gamesPlayed = 0;
						}
					} catch {
						se.gamesPlayed = 0;
					}
					try {
						if (src [i].ContainsKey ("playedwhen")) {
							se.playedWhen = src [i] ["playedwhen"];
						}
					} catch {
					}
					Add (se);
				} catch {
					throw new ArgumentException ("ScoreList Format Error", "original");
				}
			}
			Sort ();
		}
	}
	
	public void AppendCopyAndTrim (ScoreEntry srcentry)
	{
		// On an empty list the insert index becomes 0. The guard compares that index with
		// maxCount, but the trim afterwards uses ScoreListLength.
		int i = Count - 1;
		if (i < 0) {
			i = 0;
		}
		if (i < maxCount) {
			ScoreEntry copyentry = new ScoreEntry (srcentry);
			Insert (i, copyentry);
			Sort ();
			// Sort runs first, so the entry removed is the last one in sorted order.
			if (Count > ScoreListLength) {
				RemoveAt (Count - 1);
			}
		}
	}
	
	
	public void AppendCopy (ScoreEntry srcentry)
	{
		// Once the list holds 50 entries, the entry is dropped without any signal.
		if (Count < ScoreListLength) {
			ScoreEntry copyentry = new ScoreEntry (srcentry);
			Add (copyentry);
			Sort ();
		}
	}
	
	public int IndexOf (String pname)
	{
		// Only the first maxCount entries are searched here, while LastIndexOf scans the whole
		// list.
		for (int i = 0; i < Count && i < maxCount; i++) {
			if (this [i].playerName == pname) {
				return i;
			}
		}
		return -1;
	}
	
	public int LastIndexOf (String pname)
	{
		for (int i = Count - 1; i >= 0; i--) {
			if (this [i].playerName == pname) {
				return i;
			}
		}
		return -1;
	}
	
	
	public string ToXML (String groupname)
	{
		// Names and dates are escaped, so quotes or angle brackets in them stay inside their attribute.
		String buf = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<lists>\n";
		// The group name is inserted as an element name without escaping.
		buf += "\t<" + groupname + " baserank=\"" + baseRank + "\">\n";
		
		foreach (ScoreEntry se in this) {
			buf += "\t\t<player name=\"" + SecurityElement.Escape (se.playerName) + "\" " +
				"score=\"" + se.score + "\" " +
				"gamesplayed=\"" + se.gamesPlayed + "\" " +
				"playedwhen=\"" + SecurityElement.Escape (se.playedWhen) + "\"/>\n";
		}
		buf += "\t</" + groupname + ">\n</lists>\n";
		return buf;
	}

}
