using System.Collections.Generic;

/// <summary>
/// This class allows to setup a batch of tasks.
/// Those tasks will be enqueued and performed in the order they are added.
/// </summary>
public class TasksBatch : Task
{
	/// <summary>
	/// The head of the queue is the running task. It stays queued until it finishes.
	/// </summary>
	private Queue<Task>	tasks = null;

	public TasksBatch(){}

	public override void Clear()
	{
		// Clean the base variables.
		base.Clear();
		
		ClearImp();
	}

	protected override void ExtendedPerform()
	{
		PerformCurrentTask();
	}

	/// <summary>
	/// Only the current task is updated; queued ones wait.
	/// </summary>
	public override void Update()
	{
		// Update current task.
		Task current = GetCurrentTask();
		if (current != null)
		{
			current.Update();
		}
	}
	
	/// <summary>
	/// An empty or null queue finishes the batch at once.
	/// </summary>
	private void PerformCurrentTask()
	{
		if (IsDone())
		{
			NotifyTaskIsDone();
		}
		else
		{
			Task task = GetCurrentTask();
			task.Perform(OnTaskDone);
		}
	}
	
	/// <summary>
	/// The finished task is cleared and dropped before the next one starts, so each task runs once.
	/// </summary>
	private void OnTaskDone()
	{
		// Clean used task.
		Task task = GetCurrentTask();
		if (task != null)
		{
			InstanceManager.TaskManager.ReturnTask(task);
		}
		AdvancePointerToNextTask();
		PerformCurrentTask();
	}
	
	// Clean all tasks.
	protected virtual void ClearImp()
	{
		if (tasks != null)
		{
			while(tasks.Count > 0)
			{
				Task task = tasks.Dequeue();
				InstanceManager.TaskManager.ReturnTask(task);
			}
		}
	}

	// Setup the batch of tasks.
	public void EnqueueTask(Task _task)
	{
		if (tasks == null)
		{
			tasks = new Queue<Task>();
		}
		tasks.Enqueue(_task);
	}

	protected virtual Task GetCurrentTask()
	{
		Task task = null;
		if (tasks != null && tasks.Count > 0)
		{
			task = tasks.Peek();
		}
		return task;
	}

	protected virtual bool IsDone()
	{
		return (tasks == null || tasks.Count == 0);
	}
	
	protected virtual void AdvancePointerToNextTask()
	{
		if (!IsDone())
		{
			tasks.Dequeue();
		}
	}
	
}
