/*
 * Runs grid path searches on one background thread. AddSearch queues a pooled SearchObject and
 * signals the thread. DoWork takes queued searches in order, runs FindPath and moves each one to a
 * completed list. The caller polls IsSearchComplete with the handle AddSearch returned. lockItem
 * guards all three lists, and collected handles go back to a free list for reuse.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Assets.Scripts.Algorithm
{
	public class JEThreadedSearchWorker
	{
		public class SearchObject
		{
			public Vector3 from;

			public Vector3 to;

			public bool respectWalls;

			public bool linearSearch;

			public bool completed;

			public IEnumerable<GridSquare> result;
		}

		private Thread _thread;

		/// <summary>
		/// Created lazily on the worker thread at the first search and reused for every later one.
		/// </summary>
		public GridManager.MySolver _aStar;

		private AutoResetEvent _work = new AutoResetEvent(false);

		private List<SearchObject> waitingTasks = new List<SearchObject>();

		private List<SearchObject> _completedTasks = new List<SearchObject>();

		private List<SearchObject> _freeList = new List<SearchObject>();

		private int _activeSearch = -1;

		private object lockItem = new object();

		private bool active = true;

		public bool Active
		{
			get
			{
				return this.active;
			}
			set
			{
				this.active = value;
				// Signalling wakes a thread blocked in WaitOne so it rechecks Active and can leave
				// its loop.
				this._work.Set();
			}
		}

		public JEThreadedSearchWorker()
		{
			this._thread = new Thread(new ThreadStart(this.DoWork));
			this._thread.IsBackground = true;
			// A background thread does not keep the process alive when it exits.
			this._thread.Start();
		}

		public void DoWork()
		{
			while (this.Active)
			{
				if (this.waitingTasks.Count == 0)
				{
					// Blocks until AddSearch or the Active setter signals.
					this._work.WaitOne();
					this._work.Reset();
				}
				else
				{
					SearchObject searchObject = null;
					lock (this.lockItem)
					{
						searchObject = this.waitingTasks[0];
						this.waitingTasks.RemoveAt(0);
					}
					// The search runs outside the lock, so callers can queue or poll while it
					// works.
					searchObject.result = this.FindPath(searchObject.from, searchObject.to, searchObject.respectWalls, searchObject.linearSearch);
					lock (this.lockItem)
					{
						searchObject.completed = true;
						this._completedTasks.Add(searchObject);
					}
					// The pause comes after each search, so a queue of 5 takes at least 50 ms
					// beyond the search time itself.
					Thread.Sleep(10);
				}
			}
		}

		public bool IsSearchComplete(SearchObject search, out IEnumerable<GridSquare> result)
		{
			lock (this.lockItem)
			{
				for (int i = 0; i < this._completedTasks.Count; i++)
				{
					// SearchObject does not override Equals, so this is reference equality and
					// only the exact handle from AddSearch matches.
					if (this._completedTasks[i].Equals(search))
					{
						result = this._completedTasks[i].result;
						this._completedTasks[i].result = null;
						this._completedTasks[i].completed = false;
						// Once this returns true the handle is pooled, and the next AddSearch may
						// hand it out again, so the caller must stop using it.
						this._freeList.Add(this._completedTasks[i]);
						this._completedTasks.RemoveAt(i);
						return true;
					}
				}
			}
			result = null;
			return false;
		}

		public SearchObject AddSearch(Vector3 from, Vector3 to, bool respectWalls, bool linearSearch)
		{
			SearchObject searchObject = null;
			lock (this.lockItem)
			{
				if (this._freeList.Count == 0)
				{
					searchObject = new SearchObject();
				}
				else
				{
					searchObject = this._freeList[0];
					this._freeList.RemoveAt(0);
				}
				searchObject.result = null;
				searchObject.from = from;
				searchObject.to = to;
				searchObject.respectWalls = respectWalls;
				searchObject.linearSearch = linearSearch;
				searchObject.completed = false;
				this.waitingTasks.Add(searchObject);
				// Signalled inside the lock after enqueueing, so the task is already in the list
				// when the worker wakes.
				this._work.Set();
			}
			return searchObject;
		}

		private IEnumerable<GridSquare> FindPath(Vector3 from, Vector3 to, bool respectWalls, bool linearSearch)
		{
			// A blocked endpoint yields a null result, which IsSearchComplete still reports as
			// complete.
			if (GridManager.IsLocationBlocked(from) || GridManager.IsLocationBlocked(to))
			{
				return null;
			}
			Vector2 fromGridPosition = TileSelector.GetGridPositionFromPosition(from);
			Vector2 toGridPosition = TileSelector.GetGridPositionFromPosition(to);
			if (this._aStar == null)
			{
				this._aStar = new GridManager.MySolver(GridManager.Singleton.grid);
			}
			return this._aStar.Search(fromGridPosition, toGridPosition, respectWalls, linearSearch);
		}
	}
}
