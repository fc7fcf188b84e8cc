/*
 * Runs a disc lookup on a BackgroundWorker and reports the outcome through the OnComplete event.
 * Fetch hands the disc ID to the worker. The worker thread asks MicrosoftDVDTool for the disc
 * record and, when one comes back, its cover art, then packs both into a Result. The completion
 * handler unpacks that Result and raises OnComplete with the disc, the image, the cancellation
 * flag and any error. Only one lookup can run per agent at a time, and subscribing, unsubscribing
 * and raising share one lock.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Drawing;

namespace Alvotor.Utilities.MediaIDServices.DVD.Microsoft
{
    /// <summary>
    /// An agent that can be run in the background to fetch information and more
    /// from Microsoft's DVD service.
    /// </summary>
    public class MicrosoftDVDAgent
    {
        #region Fields

        protected BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// Both timeouts are read on the worker thread for each request; zero or negative makes
        /// MicrosoftDVDTool use 60000 ms instead.
        /// </summary>
        private int _connectTimeout;
        private int _readTimeout;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the connect timeout in milliseconds.
        /// </summary>
        /// <value>
        /// The connect timeout.
        /// </value>
        public int ConnectTimeout
        {
            get
            {
                return _connectTimeout;
            }
            set
            {
                _connectTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the read timeout in milliseconds.
        /// </summary>
        /// <value>
        /// The read timeout.
        /// </value>
        public int ReadTimeout
        {
            get
            {
                return _readTimeout;
            }
            set
            {
                _readTimeout = value;
            }
        }

        #endregion

        #region Events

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

        public delegate void CompleteDelegate(object sender, MicrosoftDVDDisc disc, Image image, bool cancelled, Exception error);

        public event CompleteDelegate OnComplete
        {
            add
            {
                lock (EventLocker)
                {
                    _onComplete += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Removing null clears every subscriber at once, not just one handler.
                    if (value == null)
                    {
                        _onComplete = null;
                        return;
                    }

                    _onComplete -= value;
                }
            }
        }
        protected CompleteDelegate _onComplete;
        protected virtual void NotifyOnComplete(MicrosoftDVDDisc disc, Image image, bool cancelled, Exception error)
        {
            CompleteDelegate local = null;

            // The delegate is copied under the lock and invoked outside it, so a handler may
            // subscribe or unsubscribe without blocking on EventLocker; such changes affect only
            // the next raise.
            lock (EventLocker)
            {
                local = _onComplete;
            }

            if (local != null)
            {
                local(this, disc, image, cancelled, error);
            }
        }
        #endregion

        /// <summary>
        /// Carries the fetched disc and image from the worker thread to the completion handler
        /// through DoWorkEventArgs.Result.
        /// </summary>
        private class Result
        {
            #region Public Properties

            private MicrosoftDVDDisc _disc;
            public MicrosoftDVDDisc Disc
            {
                get
                {
                    return _disc;
                }
                private set
                {
                    _disc = value;
                }
            }

            private Image _image;
            public Image Image
            {
                get
                {
                    return _image;
                }
                private set
                {
                    _image = value;
                }
            }

            #endregion

            public Result(MicrosoftDVDDisc disc, Image image)
            {
                Disc = disc;
                Image = image;
            }
        }

        #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftDVDAgent"/> class.
        /// </summary>
        public MicrosoftDVDAgent()
        {
            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            // Cancel only sets the pending flag; a running fetch still completes its network calls,
            // then reports itself cancelled.
            _worker.WorkerSupportsCancellation = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Cancels the current job.
        /// </summary>
        public void Cancel()
        {
            _worker.CancelAsync();
        }

        /// <summary>
        /// Fetchs the specified DVD disc ID.
        /// </summary>
        /// <param name="discID">The disc ID.</param>
        public void Fetch(string discID)
        {
            // A second Fetch while a lookup runs throws instead of queuing, so callers wait for
            // OnComplete before fetching again.
            if (_worker.IsBusy)
            {
                throw new Exception("Already working!");
            }

            _worker.RunWorkerAsync(discID);
        }

        #endregion

        #region Private Methods

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A null, non-string or empty ID ends the work without a Result, so OnComplete later
            // fires with a null disc, a null image, no cancellation and no error.
            string discID = (e.Argument as string);
            if (discID == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(discID))
            {
                return;
            }

            e.Result = null;

            MicrosoftDVDDisc disc = null;

            // Any failure here is swallowed, such as an ID that is not 16 characters, a network
            // error or a reply without a METADATA root. That leaves disc null, so the art fetch is
            // skipped and OnComplete reports no error.
            try
            {
                disc = MicrosoftDVDTool.FetchDisc(discID,
                                                  ConnectTimeout,
                                                  ReadTimeout);
            }
            catch
            {
            }

            Image image = null;

            // Art errors are not caught: an exception here ends the work, the worker puts it in
            // Error, and the fetched disc is lost with it.
            if (disc != null)
            {
                image = MicrosoftDVDTool.FetchArt(disc.ArtLocation,
                                                  ConnectTimeout,
                                                  ReadTimeout);
            }

            // Cancellation is checked only after both downloads are done; setting Cancel makes the
            // worker report Cancelled, and its Result then can't be read.
            e.Cancel = _worker.CancellationPending;
            e.Result = new Result(disc, image);
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Result result = null;

            try
            {
                // RunWorkerCompletedEventArgs.Result throws InvalidOperationException when the
                // work was cancelled or failed, and the catch turns both cases into a null result.
                result = (Result)e.Result;
            }
            catch
            {
            }

            // Reached for cancelled, failed or empty-ID runs; Cancelled and Error still pass
            // through so subscribers can tell these cases apart.
            if (result == null)
            {
                NotifyOnComplete(null, null, e.Cancelled, e.Error);
                return;
            }

            NotifyOnComplete(result.Disc, result.Image, e.Cancelled, e.Error);
        }

        #endregion
    }
}
