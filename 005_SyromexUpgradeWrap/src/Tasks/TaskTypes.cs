/*
 * Declares the vocabulary the task classes share: lifecycle states, the three ways a task can end,
 * the work callback, and the event, waiting and scheduling interfaces. Completion is reported
 * through AsyncTaskCompletedEventArgs. That class is abstract, so the results actually raised are
 * CAsyncTaskCompletedEventArgs. Each one carries the task, the caller's user state, the final
 * status and any error code, text or exception.
 */
using System;
using System.ComponentModel;

namespace Syromex.UpgradeWrap.Tasks
{
	public enum AsyncTaskState
	{
		None,
		Waiting,
		Working,
		Completed,
		End
	}

	/// <summary>
	/// Failed covers both a work callback that throws and one that returns false, as the tests
	/// show.
	/// </summary>
	public enum TaskCompletedStatus
	{
		Success,
		Cancelled,
		Failed
	}

	/// <summary>
	/// The returned bool is the work's outcome: true lets the task succeed, false makes it fail.
	/// </summary>
	public delegate bool AsyncTaskWorkCallback(AsyncTask sender, object workUserState);

	public delegate void AsyncTaskCompletedEventHandler(object sender, AsyncTaskCompletedEventArgs e);

	public interface IProgressChangedEventArgs
	{
		int ProgressPercentage { get; }
		object UserState { get; }
	}

	public interface IAsyncTaskEvents
	{
		event AsyncTaskCompletedEventHandler Completed;
		event ProgressChangedEventHandler ProgressChanged;
	}

	public interface IAsyncTask : IAsyncResult, IAsyncTaskEvents
	{
		/// <summary>
		/// The parameterless form returns whether the task succeeded, which is what WaitComplete
		/// passes on.
		/// </summary>
		bool WaitDone();
		bool WaitDone(int millisecondsTimeout);
		void Cancel();
		bool IsCancelled { get; }
		bool IsSuccess { get; }
		TaskCompletedStatus CompletedStatus { get; }
		int ErrorCode { get; }
		string ErrorText { get; }
		Exception Error { get; }
		int LastPercent { get; }
	}

	/// <summary>
	/// A download and install started by UpgradeInterface. WaitComplete blocks until it has finished and tells whether it succeeded.
	/// </summary>
	public interface IDownloadInstallTask : IAsyncTask
	{
		bool WaitComplete();
	}

	/// <summary>
	/// Queues tasks that AsyncTask.Start hands over (see AsyncTask.BeginSchedule and StartByScheduler).
	/// </summary>
	public interface IAsyncTaskScheduler
	{
		bool StartSchedule(AsyncTask task);
		void OnTaskCompleted(AsyncTask task);
	}

	/// <summary>
	/// All values are fixed in the constructor, so a handler sees a snapshot that later task
	/// changes cannot alter.
	/// </summary>
	public abstract class AsyncTaskCompletedEventArgs : EventArgs
	{
		protected AsyncTaskCompletedEventArgs(object task, object userState, bool completed, TaskCompletedStatus status, int errorCode, string errorText, Exception error)
		{
			Task = task;
			UserState = userState;
			IsCompleted = completed;
			Status = status;
			ErrorCode = errorCode;
			ErrorText = errorText;
			Error = error;
		}

		public object Task { get; private set; }
		public object UserState { get; private set; }
		public bool IsCompleted { get; private set; }
		public TaskCompletedStatus Status { get; private set; }
		/// <summary>
		/// Derived from Status, so the two can never disagree.
		/// </summary>
		public bool Cancelled { get { return Status == TaskCompletedStatus.Cancelled; } }
		public int ErrorCode { get; private set; }
		public string ErrorText { get; private set; }
		public Exception Error { get; private set; }
	}

	/// <summary>
	/// The only concrete arguments class, needed because the base constructor is protected.
	/// </summary>
	public class CAsyncTaskCompletedEventArgs : AsyncTaskCompletedEventArgs
	{
		public CAsyncTaskCompletedEventArgs(object task, object userState, bool completed, TaskCompletedStatus status, int errorCode, string errorText, Exception error)
			: base(task, userState, completed, status, errorCode, errorText, error)
		{ }
	}
}
