/*
 * Combines finished tasks and the current task's progress into one overall integer percentage
 * under a lock, and raises ProgressChanged with each new value.
 */
using System;

namespace Intel.Deployment.Bootstrapper.Models
{
	public class ProgressCounter
	{
		private int _tasksCompleted;
		private int _overallProgress;
		public event Action<int> ProgressChanged;
		private int _tasksTotal = 1;
		private object progressLock = new object();
		public ProgressCounter(int numberOfTasks)
		{
			_tasksTotal = numberOfTasks;
		}

		public int OverallProgress
		{
			get
			{
				return _overallProgress;
			}
			private set
			{
				_overallProgress = value;
				Action<int> handler = ProgressChanged;
				if (handler != null)
					handler(OverallProgress);
			}
		}

		public void TaskCompleted()
		{
			lock (progressLock)
			{
				_tasksCompleted++;
				OverallProgress = _tasksCompleted * 100 / _tasksTotal;
			}
		}

		public void SetTaskProgress(int progress)
		{
			lock (progressLock)
			{
				// The current task's progress is added on the same 0–100 scale as one finished
				// task, so 3 tasks, 1 done, progress 50 gives (100 + 50) / 3 = 50.
				OverallProgress = (_tasksCompleted * 100 + progress) / _tasksTotal;
			}
		}
	}
}
