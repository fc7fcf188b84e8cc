/*
 * Provides shared progress and cancellation plumbing for the coders, cyphers and hashers. A
 * subclass loop calls HandleProgress after each chunk. HandleProgress scales the fraction done to
 * the chosen ProgressResolution. Only when that whole-number step changes does it raise OnProgress
 * and then poll OnShouldContinue through CancellationRequested. A handler that asks to cancel
 * makes HandleProgress throw, which aborts the subclass loop. Both events are guarded by one lock
 * object.
 */
using System;

namespace Alvotor.Utilities.Cryptography
{
	/// <summary>
	/// Sets how many steps a full run is split into: Tens gives 10, Ones 100, Tenths 1000 and
	/// Hundredths 10000.
	/// </summary>
	public enum ProgressResolution
	{
		Tens,
		Ones,
		Tenths,
		Hundredths
	}

	public abstract class Base
	{
		public delegate void ProgressDelegate(object sender, long position, long size);

		/// <summary>
		/// A handler sets cancel to true to stop. Every handler in the chain shares the same flag,
		/// so any one of them can stop the run.
		/// </summary>
		public delegate void ShouldContinueDelegate(object sender, ref bool cancel);

		private ProgressResolution _progressResolution = ProgressResolution.Ones;

		public ProgressResolution ProgressResolution
		{
			get { return _progressResolution; }
			set { _progressResolution = value; }
		}

		private int _lastProgressReported;
		public int LastProgressReported
		{
			get { return _lastProgressReported; }
			private set { _lastProgressReported = value; }
		}

		private bool _cancellationRequested;
		public bool CancellationRequested
		{
			// Each read asks the OnShouldContinue handlers again. Once a cancel is seen it sticks
			// until the setter clears it.
			get
			{
				var cancel = false;
				NotifyOnShouldContinue(ref cancel);
				if (cancel)
				{
					_cancellationRequested = true;
				}

				return _cancellationRequested;
			}
			set { _cancellationRequested = value; }
		}

		private object _eventLocker = new object();

		protected object EventLocker
		{
			get
			{
				if (_eventLocker == null)
				{
					_eventLocker = new object();
				}

				return _eventLocker;
			}
		}

		protected ProgressDelegate _onProgress;

		public event ProgressDelegate OnProgress
		{
			add
			{
				lock (EventLocker)
				{
					_onProgress += value;
				}
			}

			remove
			{
				lock (EventLocker)
				{
					// Removing null drops every handler at once.
					if (value == null)
					{
						_onProgress = null;
					}
					else
					{
						_onProgress -= value;
					}
				}
			}
		}

		protected virtual void NotifyOnProgress(long position, long size)
		{
			ProgressDelegate onProgress;
			// The handler list is copied under the lock and invoked outside it, so handlers run
			// without holding EventLocker.
			lock (EventLocker)
			{
				onProgress = _onProgress;
			}

			if (onProgress != null)
			{
				onProgress(this, position, size);
			}
		}

		protected ShouldContinueDelegate _onShouldContinue;

		public event ShouldContinueDelegate OnShouldContinue
		{
			add
			{
				lock (EventLocker)
				{
					_onShouldContinue += value;
				}
			}

			remove
			{
				lock (EventLocker)
				{
					if (value == null)
					{
						_onShouldContinue = null;
					}
					else
					{
						_onShouldContinue -= value;
					}
				}
			}
		}

		protected virtual void NotifyOnShouldContinue(ref bool cancel)
		{
			ShouldContinueDelegate onShouldContinue;
			lock (EventLocker)
			{
				onShouldContinue = _onShouldContinue;
			}

			if (onShouldContinue != null)
			{
				onShouldContinue(this, ref cancel);
			}
		}

		protected void HandleProgress(long position, long size)
		{
			// Example: position 512 of size 2048 at Ones gives 0.25 × 100 = 25. The cast
			// truncates, so 25.9 also counts as step 25, and nothing is raised until step 26.
			var progress = (double) position/size;
			if (this.ProgressResolution == ProgressResolution.Tens) progress *= 10;
			else if (this.ProgressResolution == ProgressResolution.Ones) progress *= 100;
			else if (this.ProgressResolution == ProgressResolution.Tenths) progress *= 1000;
			else if (this.ProgressResolution == ProgressResolution.Hundredths) progress *= 10000;

			var iProgress = (int) progress;
			if (iProgress != LastProgressReported)
			{
				LastProgressReported = iProgress;

				NotifyOnProgress(position, size);

				// Cancellation is checked only when a new step is reported, not after every chunk.
				if (CancellationRequested)
				{
					throw new Exception("User cancelled operation.");
				}
			}
		}
	}
}
