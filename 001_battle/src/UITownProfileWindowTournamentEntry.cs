/*
 * Displays one past tournament result: league icon, place, rating, reward and how long ago the
 * season ended. The elapsed time is shown as at most two nonzero units, largest first, followed by
 * the localized word for "ago".
 */
using UnityEngine;

public class UITownProfileWindowTournamentEntry : MonoBehaviour
{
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
    this.leagueSprite.spriteName = "league_" + (trnmnt.league + 1);
    // Position is zero-based. Places 1 to 3 use their own sprites with empty text; every other
    // place uses a generic sprite plus the number.
    int place = trnmnt.position + 1;
    switch (place)
    {
      case 1:
      case 2:
      case 3:
        this.placeLabel.text = string.Empty;
        this.placeSprite.spriteName = string.Format("place_{0}", place);
        break;
      default:
        this.placeLabel.text = place.ToString();
        this.placeSprite.spriteName = "place_n";
        break;
    }
    this.ratingLabel.text = trnmnt.rating.ToString();
    this.rewardLabel.text = trnmnt.reward.ToString();
    long now = Server.Now;
    if (now <= trnmnt.seasonEndTime)
      UnityEngine.Debug.LogWarning("Current time is: " + now + ". Attack time is: " + trnmnt.seasonEndTime);
    // The difference is divided by 1000, so both times are in milliseconds. A season end still in
    // the future gives a negative value, which the formatter raises to 5 seconds.
    int seconds = (int) ((now - trnmnt.seasonEndTime) / 1000L);
    this.dateLabel.text = this.SecondsToStringTime(seconds);
  }

  private string SecondsToStringTime(int seconds)
  {
    int remaining = Mathf.Max(seconds, 5);
    string result = string.Empty;
    int shown = 0;
    // Example: 615600 seconds is 1 week, 0 days and 3 hours. Weeks add "1", days are skipped
    // because a zero count adds nothing, hours add "3", and the loop stops after two units.
    for (int index = 0; index < durations.Length && shown < 2; ++index)
    {
      int duration = durations[index];
      int count = remaining / duration;
      if (count != 0 || shown != 0)
      {
        if (count != 0)
        {
          result = result + count + Localization.Get(symbols[index]);
          result += count > 0 ? " " : string.Empty;
          remaining -= count * duration;
          ++shown;
        }
      }
    }
    return result + Localization.Get("AGO");
  }
}
