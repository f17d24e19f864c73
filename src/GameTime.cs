/*
 * Keeps client clocks sampled on each update and a server clock projected from the last server
 * sync, plus static helpers for player-relative durations, date-string parsing and compact
 * duration text. updateTimers samples Unity's real time since startup and the system UTC clock.
 * The server-time setter stores the client millisecond reading from the latest update, and each
 * later updateTimers adds the client time elapsed since then to the stored server value. The
 * server getters throw while their values are still negative.
 */
using System;
using UnityEngine;	

public class GameTime
{
    //time since app start in seconds : easy to compare with
	private double m_timeSinceAppStartInSeconds;
	
	//time since app start in milliseconds : easy to compare with server time.
    private double m_timeSinceAppStartInMilliseconds;

	//absolute time since system time 1970-01-01T00:00:00Z
    private double m_clientTimeInSeconds;

    /// <summary>
    /// Counted in milliseconds from DateTime's tick origin, not the Unix epoch. Projection uses
    /// only its difference from m_SyncTime, so the origin cancels out.
    /// </summary>
    private double m_clientTimeInMilliseconds;

    /// <summary>
    /// Client millisecond reading stored when the server time was last set.
    /// </summary>
    private double m_SyncTime;
    
    private double m_serverAbsoluteTimeInMilliseconds = -1;
    
    private double m_projectedServerTimeInMilliseconds = -1;
    
    public double serverAbsoluteTimeInMilliseconds
    {
    	get { 
            // Negative means unset, and the field starts at -1.
            if(m_serverAbsoluteTimeInMilliseconds < 0) {
                throw new Exception("Server time not set yet, trying to access timers too early!");
            }
            return m_serverAbsoluteTimeInMilliseconds;
        }
    	set
    	{
            // This stores the reading from the most recent updateTimers call, so a sync between
            // updates is anchored to that earlier reading.
            m_SyncTime = m_clientTimeInMilliseconds;
            m_serverAbsoluteTimeInMilliseconds = value;
		}
	}
    
    public double projectedServerTimeInMilliseconds {
        get {
            if(m_projectedServerTimeInMilliseconds < 0) {
                throw new Exception("Server time not set yet, trying to access timers too early!");
            }
            return m_projectedServerTimeInMilliseconds;
        }
    }
    
    public double gameTime
    {
        get {
            return projectedServerTimeInMilliseconds;
        }
    }
    
    public double timeSinceAppStartInSeconds {
        get {
            return m_timeSinceAppStartInSeconds;
        }
    }
    public double timeSinceAppStartInMilliseconds {
        get {
            return m_timeSinceAppStartInMilliseconds;
        }
    }
    
    public double clientAbsoluteTimeInSeconds{
        get {
            return this.m_timeSinceAppStartInSeconds;
        }
    }
    
    public double clientAbsoluteTimeInMilliseconds {
        get {
            return m_clientTimeInMilliseconds;
        }
    }
    
    public GameTime(){}
    
	public void updateTimers()
	{
        m_timeSinceAppStartInSeconds = Time.realtimeSinceStartup;
		m_timeSinceAppStartInMilliseconds = m_timeSinceAppStartInSeconds*1000.0;
        // A tick is 100 ns, so dividing by 10,000 gives milliseconds.
        m_clientTimeInMilliseconds = DateTime.UtcNow.Ticks / 10000;
        m_clientTimeInSeconds = Math.Floor(m_clientTimeInMilliseconds/1000.0);
        
        if(m_serverAbsoluteTimeInMilliseconds > 0) {
            // Projected time is the synced server value plus client time elapsed since the sync.
            // If the server time is set to 1,000,000 while the client reads 5,000, a later reading
            // of 7,500 projects 1,002,500. The value stays -1, and its getter throws, until the
            // first updateTimers after a sync.
            m_projectedServerTimeInMilliseconds = m_serverAbsoluteTimeInMilliseconds + (m_clientTimeInMilliseconds-m_SyncTime);
        }
	}
	
	public double minutesToMilliseconds(double minutes)
	{
		// For example, 2.5 minutes gives 150,000.
		double milliseconds = minutes * (1000.0 * 60.0);
				
		return milliseconds;
	}

    /**
     * Time Since Install
     * @example TimeSpan daysSinceInstall = TimeSpan.days( GameTime.SecondsSincePlayerInstall() );
    **/
    public static int SecondsSincePlayerInstall()
    {
        // InstallDate is read as Unix seconds, while LastLoginDate below is divided by 1000
        // because it is in milliseconds.
        double installDate = GameState.Player.InstallDate;

        TimeSpan ts = (DateTime.UtcNow - new DateTime(1970,1,1, 0, 0, 0, DateTimeKind.Utc) );
        double currentDate = ts.TotalSeconds;
        

        int secondsSinceInstall = (int)Mathf.Floor((float)(currentDate - installDate));


        return secondsSinceInstall;
    }

    /**
     * Time Since Last Login
     * @example TimeSpan daysSinceInstall = TimeSpan.days( GameTime.SecondsSincePlayerLastLogin() );
    **/
    public static int SecondsSincePlayerLastLogin()
    {
        double lastLogin = GameState.Player.LastLoginDate / 1000.0;

        TimeSpan ts = (DateTime.UtcNow - new DateTime(1970,1,1, 0, 0, 0, DateTimeKind.Utc) );
        double currentDate = ts.TotalSeconds;

        int secondsSinceInstall = (int)Mathf.Floor((float)(currentDate - lastLogin));


        return secondsSinceInstall;
    }
    /// <summary>
    /// Expects a time and a date separated by one space, as h:m:s then month/day/year. Any other
    /// shape returns default(DateTime), and non-numeric parts make Convert.ToInt32 throw.
    /// </summary>
    public static DateTime DateStringToDateTime(string dateString)
    {
        DateTime returnValue = new DateTime();
        if (String.IsNullOrEmpty(dateString) == false)
        {
            string[] dateSplit = dateString.Split(new char[] { ' ' });
            if (dateSplit != null && dateSplit.Length == 2)
            {
                string[] actualDateSplit = dateSplit[1].Split(new char[] { '/' });
                string[] timeSplit = dateSplit[0].Split(new char[] { ':' });
                if (actualDateSplit != null && actualDateSplit.Length == 3 && timeSplit != null && timeSplit.Length == 3)
                {
                    int year = Convert.ToInt32(actualDateSplit[2]);
                    int month = Convert.ToInt32(actualDateSplit[0]);
                    int day = Convert.ToInt32(actualDateSplit[1]);
                    int hour = Convert.ToInt32(timeSplit[0]);
                    int minute = Convert.ToInt32(timeSplit[1]);
                    int second = Convert.ToInt32(timeSplit[2]);
                    returnValue = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
                }
            }
        }
        return returnValue;
    }


    public string SecondsToDhmsFormat(double duration)
    {
        int days = (int)Mathf.Floor((float)duration / (float)86400);
        double daysRemainder = (int)Mathf.Floor((float)duration % (float)86400);

        int hours = (int)Mathf.Floor((float)daysRemainder / (float)3600);
        double hoursRemainder = (int)Mathf.Floor((float)daysRemainder % (float)3600);

        int minutes = (int)Mathf.Floor((float)hoursRemainder / (float)60);
        int seconds = (int)Mathf.Floor((float)hoursRemainder % (float)60);

        int count = 0;
        string output = string.Empty;
        // At most two units are emitted, largest first. Each check uses the whole duration, so a
        // smaller unit prints even when it is zero: 3725 gives "1h 2m ", 3605 gives "1h 0m ", and
        // anything under one second gives an empty string.
        if((int)Mathf.Floor((float)duration / (float)86400) > 0 && count < 2) {
            output = output + days.ToString() + "d ";
            ++count;
        }
        if ((int)Mathf.Floor((float)duration / (float)3600) > 0 && count < 2) {
            output = output + hours.ToString() + "h ";
            ++count;
        }
        if ((int)Mathf.Floor((float)duration / (float)60) > 0 && count < 2)
        {
            output = output + minutes.ToString() + "m ";
            ++count;
        }
        if ((int)Mathf.Floor((float)duration) > 0 && count < 2)
        {
            output = output + seconds.ToString() + "s";
            ++count;
        }
        return output;
    }
}
