using UnityEngine;

/// <summary>
/// One row of tournament history: league, place, rating, reward and how long ago the season ended.
/// </summary>
public class UITownProfileWindowTournamentEntry : MonoBehaviour
{
  /// <summary>
  /// Unit lengths in seconds, largest first, matched by index to the localization keys in symbols.
  /// </summary>
  private static int[] durations = new int[5]{ 604800, 86400, 3600, 60, 1 };
  private static string[] symbols = new string[5]{ "WEEKS_SHORT", "DAYS_SHORT", "HOURS_SHORT", "MINUTES_SHORT", "SECONDS_SHORT" };
  public UISprite leagueSprite;
  public UILabel placeLabel;
  public UISprite placeSprite;
  public UILabel ratingLabel;
  public UILabel rewardLabel;
  public UILabel dateLabel;

  public void Set(models.user.TournamentHistoryEntryModel trnmnt)
  {
    // League is zero-based, so league 0 uses sprite "league_1".
    this.leagueSprite.spriteName = "league_" + (object) (trnmnt.league + 1);
    int num1 = trnmnt.position + 1;
    // Position is zero-based. Places 1 to 3 show a medal sprite with no text, and later places
    // show the number on "place_n".
    switch (num1)
    {
      case 1:
      case 2:
      case 3:
        this.placeLabel.text = string.Empty;
        this.placeSprite.spriteName = string.Format("place_{0}", (object) (int) (trnmnt.position + 1));
        break;
      default:
        this.placeLabel.text = (trnmnt.position + 1).ToString();
        this.placeSprite.spriteName = "place_n";
        break;
    }
    this.ratingLabel.text = trnmnt.rating.ToString();
    this.rewardLabel.text = trnmnt.reward.ToString();
    // Server.Now and seasonEndTime are in milliseconds, hence the division by 1000.
    long num2 = Server.Now;
    if (num2 <= trnmnt.seasonEndTime)
      UnityEngine.Debug.LogWarning((object) ("Current time is: " + (object) num2 + ". Attack time is: " + (object) trnmnt.seasonEndTime));
    // A season not yet ended gives zero or fewer seconds. The 5-second floor below still yields a
    // positive age.
    int seconds = (int) ((num2 - trnmnt.seasonEndTime) / 1000L);
    this.dateLabel.text = this.SecondsToStringTime(seconds);
  }

  /// <summary>
  /// Shows at most two non-zero units, largest first. For example, 90061 seconds shows one day and
  /// one hour, and minutes and seconds are dropped.
  /// </summary>
  private string SecondsToStringTime(int seconds)
  {
    int num1 = Mathf.Max(seconds, 5);
    string empty = string.Empty;
    int num2 = 0;
    for (int index = 0; index < UITownProfileWindowTournamentEntry.durations.Length && num2 < 2; ++index)
    {
      int num3 = UITownProfileWindowTournamentEntry.durations[index];
      int num4 = num1 / num3;
      // After the first unit is shown, zero-valued units are skipped without being counted.
      if (num4 != 0 || num2 != 0)
      {
        if (num4 != 0)
        {
          object[] objArray = new object[4]{ (object) empty, (object) num4, (object) Localization.Get(UITownProfileWindowTournamentEntry.symbols[index]), null };
          empty = string.Concat(objArray);
          empty += num4 > 0 ? (object) " " : (object) string.Empty;
          num1 -= num4 * num3;
          ++num2;
        }
      }
    }
    return empty + Localization.Get("AGO");
  }
}
