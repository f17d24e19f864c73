/// <summary>
/// Base for objects ticked by the shared update queue. MaybeUpdate calls Update with the elapsed
/// frame delta only when unpaused and more than FrameFrequency frames have passed: with frequency 5
/// and last frame 10, frame 16 runs with delta 6. RemoveForUpdates sets isComplete.
/// </summary>
public abstract class BaseUpdateable
{	
	private int m_LastFrame;
	private bool m_complete;
	private bool m_paused;

	public abstract int FrameFrequency {get;}
	public abstract string Name {get;}
	
	// call by controller
	public bool isComplete
	{
		get { return m_complete; }
	}

	public bool MaybeUpdate(int currFrame )
	{
		bool doUpdate = false;
		if ( !m_paused && ( currFrame - m_LastFrame ) > FrameFrequency )
		{
			doUpdate = true;
			int delta = currFrame - m_LastFrame;
			m_LastFrame = currFrame;
			Update( delta );
		}
		return doUpdate;
	}
	// call by controller
	public void QueueForUpdates()
	{
		ServiceLocator.UpdateQueue.QueueForUpdates(this);
	}

	// override child
	public abstract void Update( int delta );

	// call by child
	public void RemoveForUpdates()
	{
		m_complete = true;
	}
}
