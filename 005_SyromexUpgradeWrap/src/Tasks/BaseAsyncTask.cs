/*
 * Holds the outcome, cancel flag, progress and completion signalling of a task: a subclass reports
 * progress through OnProgress, polls Sleep to notice cancellation, and calls DoComplete at the
 * end. DoComplete sets isCompleted under the lock shared with the Completed accessors, raises
 * Completed with a snapshot of the outcome, and only then sets the ManualResetEvent that WaitDone
 * blocks on. A caller released by WaitDone therefore finds the handlers already run.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Syromex.UpgradeWrap.Tasks
{
	/// <summary>
	/// State, result, progress and completion of a task; AsyncTask adds how it runs.
	/// </summary>
	public abstract class BaseAsyncTask : IDisposable
	{
		protected object userState;
		protected bool synchronous;
		protected volatile bool isCompleted;
		protected volatile bool isCancelled;
		/// <summary>
		/// Starts as Success; among the members shown, only the IsSuccess setter (to Failed) and
		/// Cancel (to Cancelled) change it.
		/// </summary>
		protected TaskCompletedStatus status = TaskCompletedStatus.Success;
		protected int lastPercent;
		protected int errorCode;
		protected string errorText;
		protected Exception error;
		private volatile AsyncTaskState state;
		private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
		private AsyncTaskCompletedEventHandler completed;
		private readonly object sync = new object();

		protected BaseAsyncTask() { }

		protected BaseAsyncTask(AsyncTaskCompletedEventHandler complete, object userState)
		{
			this.completed = complete;
			this.userState = userState;
		}

		/// <summary>
		/// Raised once when the task ends. A handler added after the end is called at once.
		/// </summary>
		public event AsyncTaskCompletedEventHandler Completed
		{
			add
			{
				// Testing isCompleted under the lock that DoComplete uses means a handler is
				// either stored and raised by OnCompleted, or called directly below, outside the
				// lock.
				lock (sync)
				{
					if (!isCompleted)
					{
						completed += value;
						return;
					}
				}
				value(this, CreateCompletedEventArgs());
			}
			remove { lock (sync) { completed -= value; } }
		}

		public event ProgressChangedEventHandler ProgressChanged;

		public event EventHandler Canceling;

		public AsyncTaskState State
		{
			get { return state; }
			protected set { state = value; }
		}

		public bool IsSuccess
		{
			get { return status == TaskCompletedStatus.Success && !isCancelled; }
			protected set
			{
				// Setting false only turns Success into Failed and leaves Cancelled as it is;
				// setting true changes nothing.
				if (!value && status == TaskCompletedStatus.Success)
				{
					status = TaskCompletedStatus.Failed;
				}
			}
		}

		public bool IsSuccessCompleted
		{
			get { return isCompleted && IsSuccess; }
		}

		public bool IsCompleted
		{
			get { return isCompleted; }
		}

		public bool IsCancelled
		{
			get { return isCancelled; }
		}

		public TaskCompletedStatus CompletedStatus
		{
			get { return status; }
		}

		public int LastPercent
		{
			get { return lastPercent; }
		}

		public int ErrorCode
		{
			get { return errorCode; }
			set { errorCode = value; }
		}

		public string ErrorText
		{
			get { return errorText; }
			set { errorText = value; }
		}

		public Exception Error
		{
			get { return error; }
		}

		public object AsyncState
		{
			get { return userState; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return waitHandle; }
		}

		public bool CompletedSynchronously
		{
			get { return synchronous; }
		}

		public virtual void Cancel()
		{
			// Does nothing once the task has completed or been cancelled, so Canceling is not
			// raised again by a repeated call.
			if (isCompleted || isCancelled)
			{
				return;
			}
			isCancelled = true;
			status = TaskCompletedStatus.Cancelled;
			OnCanceling(EventArgs.Empty);
		}

		protected virtual void OnCanceling(EventArgs e)
		{
			EventHandler handler = Canceling;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public bool WaitDone()
		{
			return WaitDone(-1);
		}

		/// <summary>
		/// Waits for the end of the task; true when it ended successfully.
		/// </summary>
		public bool WaitDone(int millisecondsTimeout)
		{
			// A timeout gives false, like a failure, and -1 waits without limit; a cancelled task
			// also gives false because IsSuccess excludes cancellation.
			return waitHandle.WaitOne(millisecondsTimeout) && IsSuccess;
		}

		protected void OnProgress(int percent)
		{
			lastPercent = percent;
			ProgressChangedEventHandler handler = ProgressChanged;
			if (handler != null)
			{
				handler(this, new ProgressChangedEventArgs(percent, userState));
			}
		}

		/// <summary>
		/// Sleeps, waking early when the task is cancelled; false when it was.
		/// </summary>
		protected bool Sleep(int millisecondsTimeout)
		{
			// The subtraction below stays correct when TickCount wraps, because the default
			// unchecked int arithmetic wraps too; asking for 120 ms sleeps 50, 50, then about 20.
			int end = Environment.TickCount + millisecondsTimeout;
			while (!isCancelled)
			{
				int left = end - Environment.TickCount;
				if (left <= 0)
				{
					return true;
				}
				Thread.Sleep(Math.Min(left, 50));
			}
			return false;
		}

		/// <summary>
		/// Marks the task completed, raises Completed, then releases the waiters. Runs once.
		/// </summary>
		protected void DoComplete()
		{
			lock (sync)
			{
				if (isCompleted)
				{
					return;
				}
				isCompleted = true;
			}
			try
			{
				OnCompleted(CreateCompletedEventArgs());
			}
			finally
			{
				// This is in finally so a throwing handler still releases the waiters; the
				// exception still reaches DoComplete's caller.
				waitHandle.Set();
			}
		}

		private AsyncTaskCompletedEventArgs CreateCompletedEventArgs()
		{
			// Takes the values at call time, so a handler added after the end gets the same
			// outcome that DoComplete reported.
			return new CAsyncTaskCompletedEventArgs(this, userState, isCompleted, status, errorCode, errorText, error);
		}

		protected virtual void OnCompleted(AsyncTaskCompletedEventArgs e)
		{
			AsyncTaskCompletedEventHandler handler;
			lock (sync)
			{
				// The delegate is copied under the lock and invoked outside it, so handlers run
				// without holding the lock.
				handler = completed;
			}
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public void Dispose()
		{
			waitHandle.Close();
		}
	}
}
