// Stand-in for the Time of Day sky asset (TOD_Sky, TOD_Components, TOD_Time, TOD_CycleParameters): nothing is
// rendered; it keeps the date and hour, advances them while Components.Time.ProgressTime is on (a full day in
// DayLengthInMinutes), and tells day from night (day from 6 to 18 o'clock).
using System;
using UnityEngine;

[Serializable]
public class TOD_CycleParameters
{
	public float Hour = 12f;
	public int Day = 1, Month = 3, Year = 2000;

	public DateTime DateTime
	{
		get { return new DateTime(Year, Month, Day).AddHours(Hour); }
		set { Year = value.Year; Month = value.Month; Day = value.Day; Hour = (float)value.TimeOfDay.TotalHours; }
	}

	public long Ticks { get { return DateTime.Ticks; } set { DateTime = new DateTime(value); } }
}

[Serializable]
public class TOD_Time
{
	public bool ProgressTime = true;
	public float DayLengthInMinutes = 30f;
}

[Serializable]
public class TOD_Components
{
	public TOD_Time Time = new TOD_Time();
}

public class TOD_Sky : MonoBehaviour
{
	public static TOD_Sky Instance { get; private set; }

	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_Components Components = new TOD_Components();
	public float SunriseHour = 6f, SunsetHour = 18f;

	public bool IsDay { get { return Cycle.Hour >= SunriseHour && Cycle.Hour < SunsetHour; } }
	public bool IsNight { get { return !IsDay; } }

	void OnEnable() { Instance = this; }

	void OnDisable() { if (Instance == this) Instance = null; }

	void Update()
	{
		TOD_Time t = Components.Time;
		if (!t.ProgressTime || t.DayLengthInMinutes <= 0f) return;
		float hour = Cycle.Hour + UnityEngine.Time.deltaTime * 24f / (t.DayLengthInMinutes * 60f);
		if (hour >= 24f) Cycle.DateTime = Cycle.DateTime.Date.AddDays(1).AddHours(hour - 24f);
		else Cycle.Hour = hour;
	}
}
