// Stand-in for the Unity engine: AsyncOperation and ResourceRequest (loads finish at once here).
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool finished;

		public bool isDone
		{
			get { return finished; }
		}

		/// <summary>A level load reads 0.9 while it waits for allowSceneActivation, as Unity reports it.</summary>
		public float progress
		{
			get { return finished ? 1f : 0.9f; }
		}

		public bool allowSceneActivation { get; set; } = true;

		internal static AsyncOperation Completed()
		{
			AsyncOperation operation = new AsyncOperation();
			operation.finished = true;
			return operation;
		}

		internal void Finish()
		{
			finished = true;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal ResourceRequest(Object asset)
		{
			this.asset = asset;
			Finish();
		}

		public Object asset { get; private set; }
	}
}
