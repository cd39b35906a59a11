using System;
using System.Collections.Generic;
using System.Threading;

using GalraLin.Common;

namespace GalraLin.Internal
{
	/// <summary>
	/// Runs work on background threads and queues callbacks that OnUpdate runs on the main thread.
	/// </summary>
	public sealed class NZAsyncManager
	{
		private readonly Queue<Action> _mainThreadQueue = new Queue<Action>();
		private bool _enabled = true;
		private int _mainThreadId = -1;

		/// <summary>
		/// True on the thread that drives the lifecycle (the one that last ran OnEnable or OnUpdate).
		/// </summary>
		public bool isMainThread
		{
			get { return Thread.CurrentThread.ManagedThreadId == _mainThreadId; }
		}

		public void RunAsync(Action action)
		{
			// A thread of its own: the work may block (IsAlive's ping, Connect), and so may the
			// host's pool threads that wait for answers.
			new Thread(() =>
			{
				try { action(); }
				catch (Exception e) { NZDebug.Exception(e); }
			}) { IsBackground = true }.Start();
		}

		public void QueueOnMainThread(Action action)
		{
			lock (_mainThreadQueue)
			{
				_mainThreadQueue.Enqueue(action);
			}
		}

		/// <summary>
		/// Runs what was queued before this call; actions queued while it runs wait for the next one.
		/// </summary>
		public void OnUpdate()
		{
			_mainThreadId = Thread.CurrentThread.ManagedThreadId;
			if (!_enabled) return;

			Action[] actions;
			lock (_mainThreadQueue)
			{
				actions = _mainThreadQueue.ToArray();
				_mainThreadQueue.Clear();
			}
			foreach (var action in actions)
			{
				try { action(); }
				catch (Exception e) { NZDebug.Exception(e); }
			}
		}

		public void OnEnable()
		{
			_mainThreadId = Thread.CurrentThread.ManagedThreadId;
			_enabled = true;
		}

		public void OnDisable()
		{
			_enabled = false;
		}
	}
}
