/*
 * Measures elapsed time: construction records the current clock ticks, and Dispose logs the
 * message with the milliseconds passed since then.
 */
using System;

public class StopWatch : IDisposable
{
	public string Message;
	public long StartTime;
	public StopWatch(string message)
	{
		Message = message;
		StartTime = DateTime.Now.Ticks;
	}
	
	public void Dispose()
	{
		// Use TimeSpan to convert Ticks to Milliseconds
		long ticks = DateTime.Now.Ticks - StartTime;
		// A tick is 100 nanoseconds, so 25,000 ticks give 2.5 ms.
		TimeSpan elapsedSpan = new TimeSpan(ticks);
		double elapsedMilliSec = elapsedSpan.TotalMilliseconds;
		
		GameLog.info (Message + " : " + elapsedMilliSec + "ms");
	}
}
