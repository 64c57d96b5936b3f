/*
 * Shows one row of a score list through three sprite texts. Rank and score are stored only as
 * formatted text and are read back by parsing it. The highlight setter recolors the background
 * button and all three texts together.
 */
using UnityEngine;
using System.Globalization;


public class ScoreListEntryHandler : MonoBehaviour
{
	/// <summary>
	/// Rank is right-aligned to 7 characters; score to 6, where "##0" still prints 0 as "0".
	/// </summary>
	const string rankFormatString = "{0,7}";
	const string scoreFormatString = "{0,6:##0}";
	const int nameLengthMax = 22;
	public SpriteText rankSpriteText;
	public SpriteText nameSpriteText;
	public SpriteText scoreSpriteText;
	public UIButton backgroundDummy;
	private static Color highlightColor = new Color (1.0f, 0.7f, 0.0f);
	private static Color highlightBackColor = new Color (0.0f, 0.7f, 1.0f);
	private static Color defaultColor = Color.white;
	public int rank {
		get {
			// int.Parse accepts the leading spaces from the padded format, so "      5" reads back
			// as 5.
			return int.Parse (rankSpriteText.Text, CultureInfo.InvariantCulture);
		}
		set {
			rankSpriteText.Text = string.Format (rankFormatString, value);
		}
	}
	public string playerName {
		get {
			return nameSpriteText.Text;
		}
		set {
			nameSpriteText.Text = value;
		}
	}
	public int score {
		get {
			return int.Parse (scoreSpriteText.Text, CultureInfo.InvariantCulture);
		}
		set {
			scoreSpriteText.Text = string.Format (scoreFormatString, value);
		}
	}
	
	/// <summary>
	/// Write-only; false restores white on both the background and the texts.
	/// </summary>
	public bool highlight {
		set {
			if (value) {
				backgroundDummy.Color = highlightBackColor;
				rankSpriteText.Color = scoreSpriteText.Color = nameSpriteText.Color = highlightColor;
			} else {
				backgroundDummy.Color = defaultColor;
				rankSpriteText.Color = scoreSpriteText.Color = nameSpriteText.Color = defaultColor;
			}
		}
	}
}
