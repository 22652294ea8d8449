using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TorvoNex.Core.Data;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// Service to capture, store and monitor live network packets dynamically from both client and server.
    /// </summary>
    public class PacketMonitorService
    {
        private static readonly Lazy<PacketMonitorService> _instance = new(() => new PacketMonitorService());
        private readonly object _lock = new object();
        
        private readonly List<PacketLogEntry> _packets = new();
        private long _currentId = 1;
        private int _maxPacketCount = 1000;
        private bool _isCapturing = false;

        public event EventHandler<PacketLogEntry>? PacketCaptured;
        public event EventHandler? Cleared;

        /// <summary>
        /// Maximum number of packets to store in memory.
        /// </summary>
        public int MaxPacketCount
        {
            get => _maxPacketCount;
            set => _maxPacketCount = value;
        }

        /// <summary>
        /// Toggle whether packets are actively being captured from the network traffic.
        /// </summary>
        public bool IsCapturing
        {
            get => _isCapturing;
            set => _isCapturing = value;
        }

        /// <summary>
        /// Thread-safe list snapshot of captured packets.
        /// </summary>
        public IReadOnlyList<PacketLogEntry> Packets
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy, so callers can enumerate it while new packets keep arriving.
                    return _packets.ToList();
                }
            }
        }

        public static PacketMonitorService Instance => _instance.Value;

        /// <summary>
        /// Record a newly captured packet entry.
        /// </summary>
        public void AddPacket(PacketLogEntry entry)
        {
            // Checked outside the lock. Entries passed while capturing is off are dropped without
            // an Id, and PacketCaptured is not raised for them.
            if (!_isCapturing) return;

            lock (_lock)
            {
                // Any Id set by the caller is overwritten. Ids count up from 1 and restart only on
                // Clear.
                entry.Id = _currentId++;
                _packets.Add(entry);
                
                // At most one oldest entry is removed per add, so after MaxPacketCount is lowered
                // the list shrinks by one per new packet. With a limit of 0 the new entry itself
                // is removed, yet PacketCaptured still fires for it.
                if (_packets.Count > _maxPacketCount)
                {
                    _packets.RemoveAt(0);
                }
            }

            // Raised after the lock is released, so handlers can read Packets or call
            // ExportToJson.
            PacketCaptured?.Invoke(this, entry);
        }

        /// <summary>
        /// Clear all stored packets in memory.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _packets.Clear();
                _currentId = 1;
            }
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Format all captured packets into a clean JSON string.
        /// </summary>
        public string ExportToJson()
        {
            lock (_lock)
            {
                // Serialized while holding the lock, so AddPacket and Clear wait until the JSON
                // string is built.
                return JsonSerializer.Serialize(_packets, new JsonSerializerOptions { WriteIndented = true });
            }
        }
    }
}
