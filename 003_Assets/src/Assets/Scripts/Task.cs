/// <summary>
/// Tasks never know about how they are executed.
/// This way we can make Speech a Task a Ship Task or an Input controller where all the elements are Tasks.
/// And a Task manager (processing manager) will take care of executing the tasks.
/// </summary>

using System;
/// <summary>
/// Subclasses start work in ExtendedPerform and must call NotifyTaskIsDone when they finish.
/// </summary>
public abstract class Task
{
	protected						EventDelegate.Callback onTaskDone = null;
	
	protected TaskManager.EType		type = TaskManager.EType.None;
	public TaskManager.EType Type
	{
		get { return type; }
		set { type = value; }
	}

	private	bool					isPerforming = false;
	public bool IsPerforming
	{
		get { return isPerforming; }
	}

	public virtual void Clear()
	{
		// Reset common variables.
		Type = TaskManager.EType.None;
		onTaskDone = null;
	}

	public virtual void Update()
	{
		// Nothing to do.
	}

	public void Perform(EventDelegate.Callback _onTaskDone = null)
	{
		// Set before ExtendedPerform, because a task may finish synchronously inside it and clear
		// the flag again.
		isPerforming = true;
		onTaskDone = _onTaskDone;
		ExtendedPerform();
	}

	protected abstract void ExtendedPerform();
	
	/// <summary>
	/// Clears the flag before the callback, so the callback can start this task again.
	/// </summary>
	protected void NotifyTaskIsDone()
	{
		isPerforming = false;
		if (onTaskDone != null)
		{
			onTaskDone();
		}
	}

}
