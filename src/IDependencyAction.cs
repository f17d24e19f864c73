using System.Collections.Generic;

/// <summary>
/// A startup step run by DependencyExecutor once every step named in Dependencies is complete;
/// the step calls Executor.onActionComplete exactly once when its work is done.
/// </summary>
public interface IDependencyAction
{
	DependencyExecutor Executor { get; set; }

	/// <summary>
	/// The key other steps list in their Dependencies.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// The text shown on the loading screen while the step runs.
	/// </summary>
	string FriendlyName { get; }

	List< string > Dependencies { get; }

	void Execute();
}
