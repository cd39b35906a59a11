/*
 * Polls a repeating interval in milliseconds against Environment.TickCount. isDone is true once
 * for each interval that passes and then restarts the count. It stays false after Stop until Start
 * is called.
 */
using System;

namespace GalraLin.Common
{
internal class NZTimer
{
	public NZTimer(int interval)
	{
		this.interval = interval;
		Start();
	}

	private int		tick	{ get; set; }
	private int		interval { get; set; }
	private bool	isPaused { get; set; }

	public bool isDone
	{
		get
		{
			// Unchecked int subtraction still gives the right elapsed time when TickCount wraps
			// past int.MaxValue.
			bool	result = Environment.TickCount - tick >= interval && isPaused == false;
			// Reading isDone resets the start tick when it returns true, so two reads in a row
			// don't both return true.
			if (result == true)		tick = Environment.TickCount;
			return result;
		}
	}

	public void Start()
	{
		tick = Environment.TickCount;
		isPaused = false;
	}
	public void Stop()
	{
		isPaused = true;
	}
}
}
