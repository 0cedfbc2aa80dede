using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Valnenix.digiDevice;
using Xunit;

namespace Valnenix.Tests
{
    /// <summary>
    /// A stand-in reader plugged through STANDIN_DIR (an entry digifob-serial or pcsc-name holding the path of a card
    /// image, or empty), seen through DeviceManager.CardReaders. Dispose unplugs it and waits for CardReaderDisconnected.
    /// </summary>
    internal sealed class PluggedReader : IDisposable
    {
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);
        readonly BlockingCollection<CardReader> connected = new BlockingCollection<CardReader>();
        readonly BlockingCollection<CardReader> disconnected = new BlockingCollection<CardReader>();
        readonly string id, entry, card = Path.GetTempFileName();

        public PluggedReader(string entryName, byte[] cardImage)
        {
            id = entryName.Substring(entryName.IndexOf('-') + 1);
            entry = Path.Combine(Environment.GetEnvironmentVariable("STANDIN_DIR"), entryName);
            DeviceManager.CardReaders.CardReaderConnected += OnConnected;
            DeviceManager.CardReaders.CardReaderDisconnected += OnDisconnected;
            Insert(cardImage);
            try { NextConnected(); }
            catch { Dispose(); throw; }
        }

        /// <summary>The reader as the last CardReaderConnected handed it out.</summary>
        public CardReader Reader { get; private set; }

        public string DisplayPath { get { return entry + ".display"; } }

        /// <summary>Inserts a card with this image, or takes the card out (null).</summary>
        public void Insert(byte[] cardImage)
        {
            if (cardImage != null)
                File.WriteAllBytes(card, cardImage);
            File.WriteAllText(entry, cardImage == null ? "" : card);
        }

        public byte[] CardImage { get { return File.ReadAllBytes(card); } }

        public CardReader NextConnected()
        {
            CardReader reader;
            Assert.True(connected.TryTake(out reader, Patience), "no CardReaderConnected for " + id);
            return Reader = reader;
        }

        public void NextDisconnected()
        {
            CardReader reader;
            Assert.True(disconnected.TryTake(out reader, Patience), "no CardReaderDisconnected for " + id);
            Assert.Same(Reader, reader);
        }

        void OnConnected(object sender, CardReaderConnectionEventArgs e)
        {
            if (e.CardReader.ConnectionPath.Contains(id))
                connected.Add(e.CardReader);
        }

        void OnDisconnected(object sender, CardReaderConnectionEventArgs e)
        {
            if (e.CardReader.ConnectionPath.Contains(id))
                disconnected.Add(e.CardReader);
        }

        public void Dispose()
        {
            File.Delete(entry);
            try
            {
                if (Reader != null)
                    NextDisconnected();
                // The scan that reported the removal is still running, and a device message that
                // arrives during a scan is dropped (GAPS §7): give it time to end before another plug.
                Thread.Sleep(500);
            }
            finally
            {
                DeviceManager.CardReaders.CardReaderConnected -= OnConnected;
                DeviceManager.CardReaders.CardReaderDisconnected -= OnDisconnected;
                File.Delete(DisplayPath);
                File.Delete(card);
            }
        }
    }
}
