/*
 * Holds one file-server listing built from text fields: its name, triggers, channels, network,
 * messages and send and queue counts. The constructor copies the strings, splits the
 * "current/total" texts into four counters, derives availability from them and marks the server
 * online. After construction, only CurrSends, CurrQueues, Channels, DefaultTrigger, IsOnline and
 * IsAvailable can be changed. IsAvailable is not recomputed when the counters are set later.
 */
using System;

namespace FserveHandler
{
    public class FServe
    {
        #region Variables
        private string strFserveName;
        private string[] strTriggers;
        private int intCurrSends;
        private int intTotalSends;
        private int intCurrQueues;
        private int intTotalQueues;
        private string strMOTD;
        private string strNote;
        private string strAd;
        private string strNick;
        private string[] strChannels;
        private string strNetwork;
        private string strDefaultTrigger;
        private int intFserveType;
        private bool bOnline;
        private bool bIsAvailable;
        #endregion

        #region Properties
        public string FserveName
        {
            get { return strFserveName; }
        }
        public string DefaultTrigger
        {
            get 
            {
                // The default trigger falls back to the first trigger and caches it. If it is set
                // back to null, the next read picks Triggers[0] again. It stays null when there
                // are no triggers.
                if (strDefaultTrigger == null && strTriggers != null && strTriggers.Length > 0)
                {
                    strDefaultTrigger = strTriggers[0];
                }
                return strDefaultTrigger; 
            }
            set { strDefaultTrigger = value; }
        }
        public string[] Triggers
        {
            get { return strTriggers; }
        }
        public int CurrSends
        {
            get { return intCurrSends; }
            set { intCurrSends = value; }
        }
        public int TotalSends
        {
            get { return intTotalSends; }
        }
        public int CurrQueues
        {
            get { return intCurrQueues; }
            set { intCurrQueues = value; }
        }
        public int TotalQueues
        {
            get { return intTotalQueues; }
        }
        public string MOTD
        {
            get { return strMOTD; }
        }
        public string Note
        {
            get { return strNote; }
        }
        public string Ad
        {
            get { return strAd; }
        }
        public string Nick
        {
            get { return strNick; }
        }
        public string Network
        {
            get { return strNetwork; }
        }
        public string[] Channels
        {
            get { return strChannels; }
            set { strChannels = value; }
        }
        public int FserveType
        {
            get { return intFserveType; }
        }
        public bool IsOnline
        {
            get { return bOnline; }
            set { bOnline = value; }
        }
        public bool IsAvailable
        {
            get { return bIsAvailable; }
            set { bIsAvailable = value; }
        }
        #endregion

        public FServe(string nick, string[] channels, string network, string fservename, string[] triggers, string sends, string queues, string motd, string note, int fservetype, string ad)
        {
            strTriggers = triggers;
            strFserveName = fservename;
            strMOTD = motd;
            strNote = note;
            strAd = ad;
            strNick = nick;
            strChannels = channels;
            strNetwork = network;
            strDefaultTrigger = null;
            intFserveType = fservetype;

            // The sends and queues texts must have the form "number/number". For example, "2/5"
            // gives current 2 and total 5. Text without a slash throws IndexOutOfRangeException,
            // non-numeric parts throw FormatException, and any parts after the second are ignored.
            this.intCurrSends = int.Parse(sends.Split('/')[0]);
            this.intTotalSends = int.Parse(sends.Split('/')[1]);
            this.intCurrQueues = int.Parse(queues.Split('/')[0]);
            this.intTotalQueues = int.Parse(queues.Split('/')[1]);
            // Only equality is tested. Sends "5/5" with queues "0/10" gives false, while "6/5"
            // with "0/10" gives true.
            if (intCurrSends == intTotalSends || intCurrQueues == intTotalQueues)
            {
                bIsAvailable = false;
            }
            else
            {
                bIsAvailable = true;
            }
            bOnline = true;
        }
        /// <summary>
        /// Leaves every field at its default, so Triggers is null, DefaultTrigger reads null, and
        /// IsOnline and IsAvailable are false.
        /// </summary>
        public FServe()
        {

        }
    }
}
