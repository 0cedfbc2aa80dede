/*
 * Keeps the set of connected card readers, keyed by connection path, and raises events as readers
 * appear and disappear. Device-change notifications from Connections, plus a one-shot timer one
 * second after construction, all lead to DetectConnections. That method rebuilds the set from HID
 * devices matching two vendor/product id pairs and from PC/SC reader names. Known paths keep their
 * existing CardReader, and new paths are opened and checked by AddCardReader. Readers no longer
 * present are reported and closed, the new dictionary replaces the old one, and only then are
 * connected events raised.
 */
namespace Valnenix.digiDevice
{
    using ObveRix.Utilities;
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::System.Threading;
    using global::System.Windows.Forms;

    /// <summary>
    /// Initialization of connection detection.
    /// </summary>
    public class CardReaders : IEnumerable
    {
        /// <summary>
        /// Both events are raised on whichever thread runs DetectConnections, such as the initial
        /// timer's thread-pool thread.
        /// </summary>
        public event CardReaderConnectionEventHandler CardReaderConnected;
        public event CardReaderConnectionEventHandler CardReaderDisconnected;
        protected virtual void OnCardReaderConnected(CardReaderConnectionEventArgs e)
        {
            if (CardReaderConnected != null)
            {
                CardReaderConnected(this, e);
            }
        }
        protected virtual void OnCardReaderDisconnected(CardReaderConnectionEventArgs e)
        {
            if (CardReaderDisconnected != null)
            {
                CardReaderDisconnected(this, e);
            }
        }

        /// <summary>
        /// Entries are never added to this dictionary in place. DetectConnections builds a new
        /// dictionary and swaps it in, so an enumerator created earlier keeps reading the old set.
        /// </summary>
        HybridDictionary cardReaders = new HybridDictionary();

        /// <summary>
        /// Subscribing before the first scan means a device change during the one-second delay also
        /// triggers a scan.
        /// </summary>
        internal CardReaders()
        {
            //get initial set of CardReaders
            Connections.ConnectionAdded += new EventHandler(Connections_ConnectionAdded);
            Connections.ConnectionRemoved += new EventHandler(Connections_ConnectionRemoved);

            global::System.Threading.Timer initial = null;
            // The single-argument Timer constructor creates the timer stopped, so initial is
            // assigned before Change starts it and the callback can dispose it. The period of -1
            // makes the timer fire only once.
            initial = new global::System.Threading.Timer(new TimerCallback(state =>
            {
                initial.Dispose();
                DetectConnections();
            }));
            initial.Change(1000, -1);
        }

        ~CardReaders()
        {
            Close();
        }

        internal void Close()
        {
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in the constructor; readers in the dictionary are not closed here.
            Connections.ConnectionAdded -= new EventHandler(Connections_ConnectionAdded);
            Connections.ConnectionRemoved -= new EventHandler(Connections_ConnectionRemoved);
        }

        /// <summary>
        /// Number of Cardreaders.
        /// </summary>
        public int Count
        {
            get
            {
                return cardReaders.Count;
            }
        }

        /// <summary>
        /// Linear search by Name; returns the first match in dictionary order, or null when none
        /// matches.
        /// </summary>
        public CardReader FindReader(string name)
        {
            foreach (CardReader cardReader in cardReaders.Values)
            {
                if (cardReader.Name == name)
                {
                    return cardReader;
                }
            }

            return null;
        }

        public CardReaders.Enumerator GetEnumerator()
        {
            return new CardReaders.Enumerator(cardReaders);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new CardReaders.Enumerator(cardReaders);
        }

        /// <summary>
        /// A Cardreader with the given connectionPath.
        /// </summary>
        public CardReader this[string connectionPath]
        {
            get
            {
                if (cardReaders.Contains(connectionPath))
                {
                    return (CardReader)cardReaders[connectionPath];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The notifications carry no device details, so both additions and removals trigger a full
        /// rescan.
        /// </summary>
        void Connections_ConnectionAdded(object sender, EventArgs e)
        {
            DetectConnections();
        }

        void Connections_ConnectionRemoved(object sender, EventArgs e)
        {
            DetectConnections();
        }

        /// <summary>
        /// Opens the path with the connection type that matches cardReaderType. It returns a
        /// CardReader only after the device acknowledges and its identity is read, and returns null
        /// on other failures. A type other than digicard or PCSC leaves cn null, so Connect throws
        /// and the general catch returns null.
        /// </summary>
        CardReader AddCardReader(CardReaderType cardReaderType, string connectionPath)
        {
            ConnectionBase cn = null;
            if (cardReaderType == CardReaderType.digicard)
            {
                cn = new HIDConnection(connectionPath);
            }
            else if (cardReaderType == CardReaderType.PCSC)
            {
                cn = new SmartCardConnection(connectionPath);
            }
            // ProtocolMismatchException is retried every 100 ms with no retry limit, so a device
            // that keeps reporting a mismatch keeps the scan in this loop.
            while (true)
            {
                try
                {
                    cn.Connect();
                    cn.ExecuteCommand(Protocol.Acknowledge());
                    CardReader cardReader = new CardReader(cn);
                    // Reading Identity here, with the result unused, forces the identity exchange
                    // now, so a reader that fails it is rejected by the catch below rather than
                    // added.
                    object identity = cardReader.Identity;
                    return cardReader;
                }
                catch (Valnenix.digiDevice.ProtocolMismatchException)
                {
                    Thread.Sleep(100);
                    continue;
                }
                catch
                {
                    // Closes what Connect opened, so each scan that skips the path does not leave
                    // another connection open.
                    if (cn != null)
                    {
                        cn.Disconnect();
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Static, so one scan at a time runs across all CardReaders instances. A scan requested
        /// while another is running returns at once and is not queued.
        /// </summary>
        private static bool inDetectConnections = false;
        private static readonly object detectLock = new object();

        void DetectConnections()
        {
            // Sets the culture on the thread running the scan so culture-dependent resources used
            // here and in the raised events follow DeviceManager.Settings.Language.
            Thread.CurrentThread.CurrentUICulture = DeviceManager.Settings.Language;
            lock (detectLock)
            {
                if (inDetectConnections)
                {
                    return;
                }
                inDetectConnections = true;
            }
            try
            {
                // allConnections becomes the new set. events holds the connected notifications,
                // which wait until that set has been swapped in.
                HybridDictionary allConnections = new HybridDictionary();
                ArrayList events = new ArrayList();

                // The Contains check skips a path already taken in this scan, so a path that
                // appears in more than one list is handled once. Known paths keep their existing
                // reader without reconnecting.
                foreach (string connectionPath in Hid.GetDevices(9835, 3072))
                {
                    if (!allConnections.Contains(connectionPath))
                    {
                        if (cardReaders.Contains(connectionPath))
                        {
                            allConnections.Add(connectionPath, cardReaders[connectionPath]);
                        }
                        else
                        {
                            // A path that fails here is left out of allConnections, so the next
                            // scan tries it again.
                            CardReader cardReader = AddCardReader(CardReaderType.digicard, connectionPath);
                            if (cardReader != null)
                            {
                                allConnections.Add(connectionPath, cardReader);
                                // cardReader is declared inside the loop body, so each delegate
                                // captures its own reader.
                                events.Add(new MethodInvoker(delegate { OnCardReaderConnected(new CardReaderConnectionEventArgs(cardReader)); }));
                            }
                        }
                    }
                }

                foreach (string connectionPath in Hid.GetDevices(9835, 3840))
                {
                    if (!allConnections.Contains(connectionPath))
                    {
                        if (cardReaders.Contains(connectionPath))
                        {
                            allConnections.Add(connectionPath, cardReaders[connectionPath]);
                        }
                        else
                        {
                            CardReader cardReader = AddCardReader(CardReaderType.digicard, connectionPath);
                            if (cardReader != null)
                            {
                                allConnections.Add(connectionPath, cardReader);
                                events.Add(new MethodInvoker(delegate { OnCardReaderConnected(new CardReaderConnectionEventArgs(cardReader)); }));
                            }
                        }
                    }
                }

                // PC/SC readers are keyed by reader name and opened as a SmartCardConnection.
                foreach (string connectionPath in SmartCard.GetReaders())
                {
                    if (!allConnections.Contains(connectionPath))
                    {
                        if (cardReaders.Contains(connectionPath))
                        {
                            allConnections.Add(connectionPath, cardReaders[connectionPath]);
                        }
                        else
                        {
                            CardReader cardReader = AddCardReader(CardReaderType.PCSC, connectionPath);
                            if (cardReader != null)
                            {
                                allConnections.Add(connectionPath, cardReader);
                                events.Add(new MethodInvoker(delegate { OnCardReaderConnected(new CardReaderConnectionEventArgs(cardReader)); }));
                            }
                        }
                    }
                }

                //what's left in cardReaders is now stale
                foreach (CardReader cardReader in cardReaders.Values)
                {
                    // Raised before Close, and while cardReaders still holds the reader, so
                    // handlers see it before it is closed.
                    if (!allConnections.Contains(cardReader.ConnectionPath))
                    {
                        OnCardReaderDisconnected(new CardReaderConnectionEventArgs(cardReader));
                        cardReader.Close();
                    }
                }

                cardReaders = allConnections;

                //let any new connections complete
                foreach (MethodInvoker mi in events)
                {
                    // Invoked after the swap so handlers can already find the new reader through
                    // the indexer, FindReader or enumeration.
                    mi.Invoke();
                }
            }
            finally
            {
                // Reset in finally so an exception during a scan does not block every later scan.
                inDetectConnections = false;
            }
        }




        /// <summary>
        /// Enumerates a copy of the keys taken at creation and reads each value from the dictionary
        /// it was given.
        /// </summary>
        public class Enumerator : IEnumerator
        {
            CardReader current;
            HybridDictionary collection;
            int index = -1;
            string[] keys;
            internal Enumerator(HybridDictionary collection)
            {
                this.index = -1;
                this.collection = collection;
                this.keys = new string[collection.Keys.Count];
                collection.Keys.CopyTo(this.keys, 0);
            }
            #region IEnumerator
            object global::System.Collections.IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }
            public bool MoveNext()
            {
                // Example with three readers: index goes 0, 1, 2 on the first three calls, and the
                // fourth call sets index to 3 and returns false.
                if (index < collection.Count - 1)
                {
                    ++index;
                    current = ((CardReader)(this.collection[this.keys[index]]));
                    return true;
                }
                index = this.collection.Count;
                return false;
            }
            public void Reset()
            {
                this.index = -1;
                this.current = null;
            }
            #endregion


            #region Public IEnumerator

            /// <summary>
            /// The current CardReader
            /// </summary>
            ///<exception cref="IndexOutOfRangeException">if <seealso cref="MoveNext"/> have not been performed.</exception>
            public CardReader Current
            {
                get
                {
                    // Throws before the first MoveNext or after Reset. Once MoveNext has returned
                    // false, index equals Count, so the last reader is still returned.
                    if (index == -1 || index > collection.Count)
                    {
                        throw new IndexOutOfRangeException("Enumerator not started.");
                    }
                    else
                    {
                        return this.current;
                    }
                }
            }
            #endregion

        }//EnumeratorCardReader
    }
}
