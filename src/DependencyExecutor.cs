/*
 * Runs registered startup actions in an order set by the names each action lists as dependencies.
 * addAction records an action as QUEUED and hands it this executor. execute registers for
 * per-frame updates, and each Update calls checkQueue, which promotes actions whose dependencies
 * are all COMPLETE and starts one of them. An action must report back through onActionComplete
 * before the next can start in serial mode. Once every recorded action is COMPLETE, finish logs
 * timings, raises both events and unregisters from updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DependencyExecutor : BaseUpdateable
{
	public const string DEPENDENCY_QUEUED = "QUEUED";
	public const string DEPENDENCY_WAIT = "WAIT";
	public const string DEPENDENCY_READY = "READY";
	public const string DEPENDENCY_EXECUTING = "EXECUTING";
	public const string DEPENDENCY_COMPLETE = "COMPLETE";
	public const string DEPENDENCY_FAILED = "FAILED";

	private Dictionary< string, IDependencyAction > m_dependencies;
	private Dictionary< string, List< string > > m_dependencyMap;
	private Dictionary< string, string > m_dependencyStates;
	private Dictionary< string, double > m_dependencyStartExecuteTime;
	private Dictionary< string, double > m_dependencyStartEnqueueTime;
	private double m_allActionStartTime;
	/// <summary>
	/// Time of the last long-running warning pass; because it starts at zero, the first pass is
	/// allowed once more than 30000 ms have passed since startup.
	/// </summary>
	private double m_lastLongRunningReport;

	public DependencyExecutor()
	{
		m_dependencies = new Dictionary< string, IDependencyAction >();
		m_dependencyStates = new Dictionary< string, string >();
		m_dependencyStartEnqueueTime = new Dictionary< string, double >();
		m_dependencyStartExecuteTime = new Dictionary< string, double >();
		m_dependencyMap = new Dictionary< string, List< string > >();
	}

	public event DependenciesCompleteHandler DependenciesComplete;
	public event DependencyUpdateHandler DepedenciesUpdate;

	public void addAction( IDependencyAction action )
	{
		// Every dictionary is keyed by action Name, so adding a second action with an existing
		// name replaces the first and resets its state to QUEUED.
		m_dependencies[ action.Name ] = action;
		m_dependencyStates[ action.Name ] = DEPENDENCY_QUEUED;
		m_dependencyStartEnqueueTime[ action.Name ] = currentTime;
		m_dependencyMap[ action.Name ] = action.Dependencies;
		// Gives the action the executor it must call onActionComplete on.
		action.Executor = this;
	}

	public Dictionary< string, double > dependencyStartEnqueueTime
	{
		get { return m_dependencyStartEnqueueTime; }
	}

	public Dictionary< string, double > dependencyStartExecuteTime
	{
		get { return m_dependencyStartExecuteTime; }
	}

	public int numberOfActions
	{
		get { return m_dependencies.Keys.Count; }
	}

	public double percentComplete
	{
		get
		{
			double result = 0;
			int doneCount = 0;
			foreach (KeyValuePair< string, string > keyAndValue in m_dependencyStates)
			{
				if (keyAndValue.Value == DEPENDENCY_COMPLETE)
				{
					doneCount ++;
				}
			}
			
			// Counts only COMPLETE states over all actions: 3 of 4 complete gives 0.75, and with
			// no actions the float division gives NaN.
			result = ( float )doneCount / ( float )numberOfActions;
			return result;
		}
	}

	/// <summary>
	/// Execution time in ms per action name, filled by onActionComplete and printed by finish.
	/// </summary>
	Dictionary<string, double> Timings = new Dictionary<string, double>();

	public void execute()
	{
		GameLog.info( "Running " + numberOfActions + " init actions" );
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		ServiceLocator.UpdateQueue.QueueForUpdates( this );
		m_allActionStartTime = currentTime;
	}

	/// <summary>
	/// When true, checkQueue starts nothing while any action is EXECUTING, so at most one action
	/// runs at a time.
	/// </summary>
	public bool forceSerial = true;

	public void onActionComplete( IDependencyAction action )
	{
		m_dependencyStates[ action.Name ] = DEPENDENCY_COMPLETE;
		double queueTime = currentTime - m_dependencyStartEnqueueTime[ action.Name ];
		// The execute start time exists only once checkQueue has started this action, so calling
		// this for an action that was never started throws on the dictionary lookup.
		double execTime = currentTime - m_dependencyStartExecuteTime[ action.Name ];

		TimeTracker.DeltaTime("Depend." + action.Name.Replace("DependencyAction",""),true);

		GameLog.warnSample( action.Name + " completed after time queued: " + queueTime + " MS, exec: " + execTime + " MS" );
		Timings[ action.Name ] = execTime;

		if (ServiceLocator.Stats != null) {
			ServiceLocator.Stats.CountSample("system", "load_step_complete", action.Name);
		}

		isExecuting = false;
	}

	public float currentTime
	{
		get { return Time.realtimeSinceStartup * 1000; }
	}

	bool isExecuting = false;

	public string LastDependencyStarted;

	public void checkQueue()
	{
		bool queueUnfinished = false;
		bool queueExecuting = false;
		foreach (KeyValuePair< string, string > keyAndValue in m_dependencyStates)
		{
			string state = keyAndValue.Value;
			if (state != DEPENDENCY_COMPLETE)
			{
				queueUnfinished = true;
			}

			if (state == DEPENDENCY_EXECUTING)
			{
				queueExecuting = true;
			}
		}

		// A serial run waits here until the executing action reports completion.
		if (queueExecuting && forceSerial)
		{
			return;
		}

		// finish runs once nothing is unfinished; the scan below then finds nothing to start.
		if (!queueUnfinished)
		{
			finish();
		}

		List< string > readyList = new List< string >();
		foreach (KeyValuePair< string, string > keyAndValue in m_dependencyStates)
		{
			string key = keyAndValue.Key;
			// An action is ready only when every listed dependency has been added and is COMPLETE,
			// so a name that was never added keeps it waiting; for example,
			// AchievementLoadDependencyAction stays QUEUED until its three dependencies are all
			// COMPLETE.
			if (m_dependencyStates[ key ] == DEPENDENCY_QUEUED || m_dependencyStates[ key ] == DEPENDENCY_WAIT)
			{
				bool allDependenciesComplete = true;
				foreach (string dependencyName in m_dependencyMap[ key ])
				{
					if (!m_dependencyStates.ContainsKey( dependencyName ) || m_dependencyStates[ dependencyName ] != DEPENDENCY_COMPLETE)
					{
						allDependenciesComplete = false;
						break;
					}
				}

				if (allDependenciesComplete)
				{
					readyList.Add(key);
				}
			}
		}

		// States change only after the scan, because a Dictionary cannot be modified while it is
		// being enumerated.
		foreach (var readyValue in readyList)
		{
			m_dependencyStates[ readyValue ] = DEPENDENCY_READY;
		}

		string firstReady = null;
		// Only one action starts per call: the first READY entry in dictionary enumeration order.
		// Other READY actions keep that state and are picked up on later updates.
		foreach (KeyValuePair< string, string > keyAndValue in m_dependencyStates)
		{
			string key = keyAndValue.Key;
			if (m_dependencyStates[ key ] == DEPENDENCY_READY)
			{
				firstReady = key;
				break;
			}
		}

		if (firstReady != null)
		{
			IDependencyAction firstAction = m_dependencies[firstReady];
			GameLog.info( "Starting init action " + firstAction.Name );
			LastDependencyStarted = firstAction.FriendlyName;
			if (DepedenciesUpdate != null)
			{
				DepedenciesUpdate( percentComplete, firstAction.FriendlyName );
			}
			else
			{
			}

			TimeTracker.StartTime("Depend." + firstAction.Name.Replace("DependencyAction",""));

			m_dependencyStartExecuteTime[ firstAction.Name ] = currentTime;
			// State and start time are set before Execute, because an action may call
			// onActionComplete from inside Execute.
			m_dependencyStates[firstReady] = DEPENDENCY_EXECUTING;
			isExecuting = true;

			firstAction.Execute();
		}
		else if (currentTime - m_lastLongRunningReport > 30000)
		{
			m_lastLongRunningReport = currentTime;
			foreach (KeyValuePair< string, string > keyAndValue in m_dependencyStates)
			{
				string key = keyAndValue.Key;
				if (m_dependencyStates[ key ] == DEPENDENCY_EXECUTING)
				{
					double runtime = currentTime - m_dependencyStartExecuteTime[ key ];
					if (runtime >= 30000)
					{
						GameLog.warn( key + " has been executing for " + runtime + " MS" );
					}
				}
			}

		}
	}

	private void finish()
	{

		double duration = currentTime - m_allActionStartTime;
		MonoBehaviorExtensions.SetTimeout( ServiceLocator.MainGame, 10f, () => ServiceLocator.MainGame.ResetSleepTimeout() );
		GameLog.warnSample( "Finished executing " + numberOfActions + " in " + duration + " MS" );
		int durationInSeconds = (int)(duration / 1000);

		GameLog.info( "===== Break Down =====" );
		foreach(KeyValuePair<string,double> pair in Timings)
		{
			GameLog.info( pair.Key + " : " + pair.Value + " MS" );
		}

		if (ServiceLocator.Stats != null) {
			ServiceLocator.Stats.Count("load_complete", durationInSeconds.ToString());
		}

		if (DepedenciesUpdate != null)
		{
			DepedenciesUpdate( 1.0f, "DONE!" );
		}
		if (DependenciesComplete != null)
		{
			DependenciesComplete();
		}

		RemoveForUpdates();
	}

	public override int FrameFrequency {
		get {
			return 0;
		}
	}

	public override string Name {
		get {
				return "DependencyExecutor";
		}
	}

	public override void Update(int delta) {
		checkQueue();
	}

}
