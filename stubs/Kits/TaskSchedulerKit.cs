// Stands in for the maker's TaskSchedulerKit library over the Windows Task Scheduler, a host that is not rebuilt: it holds no tasks.
using System;
using System.Collections.Generic;

namespace TELTATRO.TaskSchedulerKit
{
	public class ScheduledTasks : IDisposable
	{
		public string[] GetTaskNames()
		{
			return new string[0];
		}

		public Task OpenTask(string name)
		{
			return null;
		}

		public void Dispose()
		{
		}
	}

	public class Task
	{
		public List<Trigger> Triggers { get; } = new List<Trigger>();

		public void Save()
		{
		}

		public void Close()
		{
		}
	}

	public class Trigger
	{
		public bool Disabled { get; set; }
	}
}
