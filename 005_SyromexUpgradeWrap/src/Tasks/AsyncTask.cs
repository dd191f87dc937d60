/*
 * Runs one unit of work, either on the calling thread or on a thread-pool thread, and tracks its
 * state, progress, errors and completion on top of BaseAsyncTask. Start moves the task out of
 * None, or hands it to a scheduler that later calls StartByScheduler. DoWork runs the OnWork
 * override and then the optional work callback, raises completion, notifies the scheduler and sets
 * End. While a parent waits on or executes child tasks it keeps them in childTasks so Cancel
 * reaches them, folds their progress into its own through step counting, and afterwards copies
 * their errors back.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Syromex.UpgradeWrap.Helpers;

namespace Syromex.UpgradeWrap.Tasks
{
	public class AsyncTask : BaseAsyncTask, IAsyncTask, IAsyncResult, IAsyncTaskEvents, IDisposable
	{
		/// <summary>
		/// Plain AsyncCallback, invoked with this task in OnCompleted before the base completion
		/// event is raised.
		/// </summary>
		protected internal AsyncCallback asyncCompleted;
		private AsyncTaskWorkCallback workCallback;
		protected object workUserState;
		private int stepCount;
		private int stepIndex;
		/// <summary>
		/// Holds the children only for the length of a wait or execute call and is cleared in each
		/// finally block, so Cancel forwards to children only while this task is blocked on them.
		/// </summary>
		private IAsyncTask[] childTasks;
		/// <summary>
		/// Set by BeginSchedule and cleared by OnScheduleCompleted, so a scheduler hears of
		/// completion at most once.
		/// </summary>
		private IAsyncTaskScheduler scheduler;


		public AsyncTask() { }

		public AsyncTask(object userState)
		{
			this.userState = userState;
		}

		public AsyncTask(AsyncCallback callback, object userState)
		{
			this.userState = userState;
			this.asyncCompleted = callback;
		}

		public AsyncTask(AsyncTaskCompletedEventHandler complete, object userState)
			: base(complete, userState)
		{ }

		public AsyncTask(AsyncTaskWorkCallback workCallback, object workUserState)
			: this(workCallback, workUserState, (AsyncTaskCompletedEventHandler)null, null)
		{ }

		public AsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, AsyncTaskCompletedEventHandler complete, object completeUserState)
			: base(complete, completeUserState)
		{
			this.workCallback = workCallback;
			this.workUserState = workUserState;
		}

		public AsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, AsyncCallback complete, object completeUserState)
		{
			this.workCallback = workCallback;
			this.workUserState = workUserState;
			this.asyncCompleted = complete;
			this.userState = completeUserState;
		}

		protected void Reset()
		{
			// Step counters and the scheduler are left alone here; StartInternal zeroes the step
			// counters itself.
			State = AsyncTaskState.None;
			isCompleted = false;
			isCancelled = false;
			status = TaskCompletedStatus.Success;
			lastPercent = 0;
			errorCode = 0;
			errorText = null;
			error = null;
		}

		public override void Cancel()
		{
			// Read into a local because a wait running on another thread may set the field to null
			// in its finally block at the same time.
			IAsyncTask[] childTasks = this.childTasks;
			if (childTasks != null)
			{
				foreach (IAsyncTask childTask in childTasks)
				{
					childTask.Cancel();
				}
				this.childTasks = null;
			}
			base.Cancel();
		}

		protected override void OnCanceling(EventArgs e)
		{
			base.OnCanceling(e);
			// Only a never-started asynchronous task needs this: no DoWork will run for it, so
			// DoComplete is queued on a pool thread so that completion is still raised.
			if (State == AsyncTaskState.None && !synchronous)
			{
				WaitCallback cb = DoComplete;
				cb.BeginInvoke(null, null, null);
			}
		}

		void DoComplete(object state)
		{
			DoComplete();
		}

		/// <summary>
		/// 等待子任务执行完成。
		/// </summary>
		public bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout)
		{
			return WaitTaskDone(task, null, millisecondsTimeout);
		}

		public bool WaitTaskDone(IAsyncTask task, IAsyncTask[] childrens)
		{
			return WaitTaskDone(task, childrens, -1);
		}

		public bool WaitTaskDone(IAsyncTask task, IAsyncTask[] childrens, int millisecondsTimeout)
		{
			// Returns false at once, without waiting, when this task is already cancelled or the
			// task is null or this task itself.
			if (this.IsCancelled || task == null || task == this)
			{
				return false;
			}

			if (StepCount > 0)
			{
				// Progress is forwarded only when steps are counted; removing before adding keeps
				// the handler from being attached twice.
				task.ProgressChanged -= OnStepProgressChanged;
				task.ProgressChanged += OnStepProgressChanged;
			}

			// When childrens is given, Cancel is forwarded to those tasks instead of the waited
			// task alone.
			childTasks = childrens == null ? new IAsyncTask[] { task } : childrens;
			bool res;
			try
			{
				res = task.WaitDone(millisecondsTimeout);
			}
			finally
			{
				task.ProgressChanged -= OnStepProgressChanged;
				// A completed child's error code, text and exception replace this task's; its
				// status and cancelled flag are copied only when the child was cancelled, so a
				// failed child alone does not change this task's status.
				if (task.IsCompleted && task != null)
				{
					errorCode = task.ErrorCode;
					errorText = task.ErrorText;
					error = task.Error;
					if (task.IsCancelled)
					{
						this.status = task.CompletedStatus;
						this.isCancelled = task.IsCancelled;

					}
				}
				childTasks = null;
			}
			return res;
		}

		/// <summary>
		/// 等待子任务执行完成。
		/// </summary>
		public bool WaitTaskDone(IAsyncTask task)
		{
			return WaitTaskDone(task, -1);
		}

		public bool WaitAll(params IAsyncTask[] tasks)
		{
			return WaitAll(tasks, -1);
		}

		/// <summary>
		/// Collects each task's AsyncWaitHandle and blocks until all are signalled or the timeout
		/// passes (-1 waits forever); returns false on timeout.
		/// </summary>
		public bool WaitAll(IAsyncTask[] tasks, int millisecondsTimeout)
		{
			if (IsCancelled)
			{
				return false;
			}
			childTasks = tasks;
			try
			{
				WaitHandle[] handles = new WaitHandle[tasks.Length];
				int idx = 0;
				foreach (IAsyncTask asyncTask in tasks)
				{
					handles[idx] = asyncTask.AsyncWaitHandle;
					idx++;
				}

				return WaitHandle.WaitAll(handles, millisecondsTimeout, true);
			}
			finally
			{
				childTasks = null;
			}
		}

		public IAsyncTask WaitAny(params IAsyncTask[] tasks)
		{
			return WaitAny(tasks, -1);
		}

		public IAsyncTask WaitAny(IAsyncTask[] tasks, int millisecondsTimeout)
		{
			if (IsCancelled)
			{
				return null;
			}
			childTasks = tasks;
			try
			{
				WaitHandle[] handles = new WaitHandle[tasks.Length];
				int idx = 0;
				foreach (IAsyncTask asyncTask in tasks)
				{
					handles[idx] = asyncTask.AsyncWaitHandle;
					idx++;
				}

				// Example: with three tasks and the second signalled first, index is 1 and
				// tasks[1] is returned; a timeout result fails the checks and gives null.
				int index = WaitHandle.WaitAny(handles, millisecondsTimeout, true);
				if (index >= 0 && index < tasks.Length && index != WaitHandle.WaitTimeout)
				{
					return tasks[index];
				}
				return null;
			}
			finally
			{
				childTasks = null;
			}
		}

		public bool Start(bool synchronous, object workUserState)
		{
			// An already started task is not restarted; the call waits for the current or finished
			// run and returns its outcome.
			if (State != AsyncTaskState.None)
			{
				return WaitDone();
			}
			this.workUserState = workUserState;
			this.synchronous = synchronous;
			// With a scheduler the task only moves to Waiting; the scheduler decides when to call
			// StartByScheduler, which does the real start.
			if (scheduler != null)
			{
				State = AsyncTaskState.Waiting;
				return scheduler.StartSchedule(this);
			}
			return StartInternal();
		}

		bool StartInternal()
		{
			stepCount = 0;
			stepIndex = 0;
			State = AsyncTaskState.Waiting;
			// Synchronous runs give the real success result; asynchronous runs return true as soon
			// as the work is queued, before any outcome is known.
			if (synchronous)
			{
				DoWork(workUserState);
				return IsSuccessCompleted;
			}
			ThreadPool.QueueUserWorkItem(DoWork, workUserState);
			return true;
		}

		internal bool BeginSchedule(IAsyncTaskScheduler scheduler)
		{
			// Claims only an unstarted task; a task that has left None keeps its state and
			// scheduler, and false is returned.
			bool res = State == AsyncTaskState.None;
			if (res)
			{
				this.scheduler = scheduler;
				State = AsyncTaskState.Waiting;
			}
			return res;
		}

		public bool Start(bool synchronous)
		{
			return Start(synchronous, workUserState);
		}

		public bool StartWithStatus(bool synchronous, bool isSuccess, bool isCancelled, int errorCode, string errorText, Exception error)
		{
			if (State != AsyncTaskState.None)
			{
				return WaitDone();
			}
			// The &= keeps any earlier failure; the preset outcome is then combined again with
			// OnWork's result in DoWork, and error details are stored only for a failed preset.
			this.IsSuccess &= isSuccess;
			this.isCancelled = isCancelled;
			if (!isSuccess)
			{
				this.errorCode = errorCode;
				this.errorText = errorText;
				this.error = error;
			}
			return Start(synchronous);
		}

		public bool Start()
		{
			return Start(false);
		}

		public bool StartByScheduler(IAsyncTaskScheduler scheduler)
		{
			// Only the scheduler that claimed the task may start it, and only while the task is
			// still Waiting.
			return this.State == AsyncTaskState.Waiting && this.scheduler == scheduler && StartInternal();
		}

		public bool ExecuteTask(IAsyncTask task, object workUserState)
		{
			AsyncTask asyncTask = task as AsyncTask;
			// An unstarted AsyncTask is run synchronously on this thread; any other task is only
			// waited on.
			if (asyncTask != null && !asyncTask.IsStarted)
			{
				return ExecuteTask(asyncTask, workUserState);
			}
			return WaitTaskDone(task);
		}

		public bool ExecuteTask(IAsyncTask task)
		{
			return ExecuteTask(task, null);
		}

		public bool ExecuteTask(AsyncTask task)
		{
			return ExecuteTask(task, task.WorkUserState);
		}

		public bool ExecuteTask(AsyncTask task, object workUserState)
		{
			if (task == null || task == this || IsCancelled)
			{
				return false;
			}

			task.ProgressChanged -= OnStepProgressChanged;
			task.ProgressChanged += OnStepProgressChanged;
			try
			{
				childTasks = new IAsyncTask[] { task };
				// A child that has already started is only waited on; otherwise it runs
				// synchronously here, using the given workUserState or, when that is null, the
				// child's own.
				if (task.IsStarted)
				{
					return task.WaitDone();
				}
				else if (workUserState != null)
				{
					return task.Start(true, workUserState);
				}
				return task.Start(true);
			}
			finally
			{
				task.ProgressChanged -= OnStepProgressChanged;
				childTasks = null;

				// Unlike WaitTaskDone, the child's error fields are copied whether or not it
				// completed.
				errorCode = task.ErrorCode;
				errorText = task.ErrorText;
				error = task.Error;
				if (task.IsCancelled)
				{
					this.status = task.CompletedStatus;
					this.isCancelled = task.IsCancelled;

				}
			}
		}

		protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
		{
			// Order matters: the scheduler is notified and the state set to Completed before the
			// plain callback and the base event see the task.
			OnScheduleCompleted();
			State = AsyncTaskState.Completed;
			AsyncCallback callback = asyncCompleted;
			if (callback != null)
			{
				callback(this);
			}
			base.OnCompleted(e);
		}

		public void OnStepProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ReportStepProgress(e.ProgressPercentage);
		}

		public void OnStepProgressChanged(object sender, IProgressChangedEventArgs e)
		{
			ReportStepProgress(e.ProgressPercentage);
		}

		/// <summary>
		/// 报告某个信号任务的进度。
		/// </summary>
		public void ReportStepProgress(int percent)
		{
			// Nothing is reported until steps are counted. Example: stepCount 4, stepIndex 1,
			// percent 50 gives (100 + 50) / 4 = 37; percent is capped at 100 first.
			if (stepCount > 0)
			{
				int p = Math.Min(100, percent);
				int d = Math.Min(100, (stepIndex * 100 + p) / stepCount);
				OnProgress(d);
			}
		}

		/// <summary>
		/// 增加已经完成的信号量的个数。
		/// </summary>
		public void IncStep()
		{
			// stepIndex never passes stepCount, and progress is reported only when it rises.
			// Example: stepCount 3, second step gives 200 / 3 = 66.
			if (stepIndex < stepCount)
			{
				stepIndex++;
				int d = Math.Min(100, stepIndex * 100 / stepCount);
				if (d > LastPercent)
				{
					OnProgress(d);
				}
			}
		}

		public void IncStepCount(int inc)
		{
			// The first call counts from 1 rather than 0, so IncStepCount(2) on a fresh task gives
			// stepCount 3.
			if (stepCount == 0)
			{
				stepCount = 1;
			}
			stepCount += inc;
		}

		public void IncStepCount()
		{
			if (stepCount == 0)
			{
				stepCount = 1;
			}
			stepCount++;
		}

		void OnScheduleCompleted()
		{
			IAsyncTaskScheduler s = scheduler;
			if (s != null)
			{
				scheduler = null;
				s.OnTaskCompleted(this);
			}
		}

		public int StepCount
		{
			get { return stepCount; }
			set { stepCount = value; }
		}

		/// <summary>
		/// 完成的信号量的个数。
		/// </summary>
		public int StepIndex
		{
			get { return stepIndex; }
		}

		private void DoWork(object workUserState)
		{
			this.State = AsyncTaskState.Working;

			// Emits 0% once at the start unless progress was already reported or the task is
			// cancelled.
			if (!IsCancelled && LastPercent == 0)
			{
				OnProgress(0);
			}
			try
			{
				if (!IsCancelled)
				{
					// &= makes any false result stick: a failed preset from StartWithStatus, a
					// false from OnWork or a false from the callback.
					IsSuccess &= OnWork(workUserState);
					if (workCallback != null)
					{
						IsSuccess &= workCallback(this, workUserState);
					}
				}
			}
			catch (Exception exception)
			{
				error = exception;
				errorText = exception.Message;
				System.Diagnostics.Trace.WriteLine(errorText);
				System.Diagnostics.Trace.Write(exception.StackTrace);
				// The exception is recorded, and the status becomes Failed unless the task was
				// already marked Cancelled.
				if (status != TaskCompletedStatus.Cancelled)
				{
					status = TaskCompletedStatus.Failed;
				}
			}
			finally
			{
				// A closing 100% is reported only for a successful, uncancelled run that has not
				// already completed.
				if (!isCompleted && IsSuccess && LastPercent < 100 && !IsCancelled)
				{
					OnProgress(100);
				}
				State = AsyncTaskState.Completed;
				DoComplete();
				// OnScheduleCompleted nulls the scheduler before calling it, so the later call
				// from OnCompleted does nothing if this one already ran.
				OnScheduleCompleted();
				State = AsyncTaskState.End;
			}
		}

		/// <summary>
		/// 做任务事件。
		/// </summary>
		protected virtual bool OnWork(object workUserState)
		{
			// The base work marks the task Working and passes the current success flag through;
			// overrides return false to fail the task.
			this.State = AsyncTaskState.Working;
			return IsSuccess;
		}

		public object WorkUserState
		{
			get { return workUserState; }
		}

		public bool IsStarted
		{
			// True for every state past None, including Waiting while held by a scheduler.
			get { return State != AsyncTaskState.None; }
		}
	}
}
