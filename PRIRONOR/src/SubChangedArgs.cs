using System;

namespace PRIRONOR
{
    /// <summary>
    /// A quote grid subscribed to (or left) a streamer.
    /// </summary>
    public class SubChangedArgs : EventArgs
    {
        public SubChangedArgs(string streamerID, bool subscribed)
        {
            StreamerID = streamerID;
            Subscribed = subscribed;
        }

        public string StreamerID { get; private set; }

        public bool Subscribed { get; private set; }
    }
}
