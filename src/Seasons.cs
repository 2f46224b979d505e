using System;
using System.Globalization;

/// <summary>
/// The seasonal events by today's date: Christmas and the Spring Festival, which change logos,
/// pickups and the present at a run's end.
/// </summary>
public static class Seasons
{
	public class Season
	{
		public bool active;
	}

	public static Season Christmas = new Season();
	public static Season China = new Season();

	public static bool isSeasonActive;
	/// <summary>
	/// While true, a run's end offers the season's daily present (GiftScreen) before game over.
	/// </summary>
	public static bool usingPresents;

	/// <summary>
	/// Called as each new level is configured, so a season starts or ends with the next level.
	/// </summary>
	public static void Update()
	{
		DateTime today = DateTime.Today;

		// 1 December to 6 January.
		Christmas.active = today.Month == 12 || (today.Month == 1 && today.Day <= 6);

		// Lunar New Year's Eve to the Lantern Festival, the 15th day of the first lunar month.
		ChineseLunisolarCalendar lunar = new ChineseLunisolarCalendar();
		DateTime newYear = lunar.ToDateTime(today.Year, 1, 1, 0, 0, 0, 0);
		China.active = today >= newYear.AddDays(-1) && today <= newYear.AddDays(14);

		isSeasonActive = Christmas.active || China.active;
		usingPresents = Christmas.active;
	}
}
