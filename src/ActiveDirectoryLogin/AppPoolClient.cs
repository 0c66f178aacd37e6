namespace ActiveDirectoryLogin
{
    using System;
    using System.ServiceModel;
    using System.Timers;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Handles the client to the App pool, to check whether the application needs to restart
    /// its application routes.
    /// </summary>
    public class AppPoolClient
    {
        private Timer checkRouteReload;

        private AppPoolService.AppPoolServiceClient client;

        private bool opened;

        private readonly object reopenLock = new object();

        /// <summary>
        /// Identifies this worker to the app pool service. A new id is created on every reopen.
        /// </summary>
        private string processId;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppPoolClient"/> class.
        /// </summary>
        public AppPoolClient()
        {
            this.processId = Guid.NewGuid().ToString();
            this.opened = false;
        }

        /// <summary>
        /// Sends a message to the App-Pool telling to reload the routes to all the other clients.
        /// </summary>
        public void NotifyWorkers()
        {
            try
            {
                // Calls are skipped until Open has registered with the service.
                if (this.opened)
                {
                    this.client.ReloadRouteTable(this.processId);
                }
            }
            catch (Exception)
            {
                // No communication possible
            }
        }

        /// <summary>
        /// Gets called every 300ms to check whether the app-pool tells the application to reload
        /// it's routes. Called by a timer of the client.
        /// </summary>
        /// <param name="source"> Source that called this event. </param>
        /// <param name="e">     The parameters for the elapsed event. </param>
        public void OnReloadTimer(object source, ElapsedEventArgs e)
        {
            try
            {
                if (this.client.State == CommunicationState.Opened)
                {
                    // Reloads routes only after registration succeeded and the service reports a
                    // pending reload for this id.
                    if (this.opened && this.client.NeedsReload(this.processId))
                    {
                        MvcApplication.ReloadRoutes();
                    }
                }
                else if (this.client.State == CommunicationState.Faulted
                    || this.client.State == CommunicationState.Closed)
                {
                    // A faulted or closed channel cannot be reused, so a new client is created and
                    // registered.
                    this.ReOpen();
                }
            }
            catch (Exception)
            {
                // Any failed call also triggers a reopen under a new id.
                this.ReOpen();
            }
        }

        /// <summary>
        /// Opens the client to send and receive feedback from the App-Pool.
        /// </summary>
        public void Open()
        {
            try
            {
                this.client = new AppPoolService.AppPoolServiceClient();
                this.client.RegisterClient(this.processId);

                // Set only after RegisterClient succeeds. If registration throws, no timer starts
                // and nothing retries.
                this.opened = true;

                // System.Timers.Timer raises Elapsed on thread pool threads every 300 ms. A tick
                // can overlap a slower previous one.
                this.checkRouteReload = new Timer(300);
                this.checkRouteReload.Elapsed += this.OnReloadTimer;
                this.checkRouteReload.AutoReset = true;
                this.checkRouteReload.Enabled = true;
            }
            catch (Exception)
            {
                // No communication channel is possible
            }
        }

        /// <summary>
        /// Removes the client from the App-Pool.
        /// </summary>
        public void RemoveClient()
        {
            try
            {
                if (this.opened)
                {
                    this.client.RemoveClient(this.processId);
                }
            }
            catch (Exception)
            {
                // No communication is possible
            }
        }

        private void ReOpen()
        {
            lock (this.reopenLock)
            {
                try
                {
                    // Stops the old timer once Open has created a new client, id and timer; if Open
                    // fails, the old timer keeps ticking so a later tick retries.
                    Timer oldTimer = this.checkRouteReload;
                    this.processId = Guid.NewGuid().ToString();
                    this.opened = false;
                    this.Open();
                    if (this.opened)
                    {
                        oldTimer.Dispose();
                    }
                }
                catch (Exception)
                {
                    // No communication channel is possible
                }
            }
        }
    }
}
