/*
 * A fixed descriptor for a bonus game. Only the game id comes from the caller; every other value
 * is set to a constant in the constructor or returned by a getter. Extension queries report none,
 * and the Raltero checks report enabled with an empty message whatever the device. StateChanged
 * keeps its handler list with a lock-free compare-and-swap loop.
 */
using System;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Core
{
    public class RalteroBonusGameDescriptor : IGameDescriptor, IExtensionSupport
    {
        /// <summary>
        /// Backing delegate for StateChanged; it is only replaced through
        /// Interlocked.CompareExchange in the accessors.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<GameState>> stateChanged;
        private string gameVersion;

        /// <summary>
        /// Set through the write-only private properties below; the constructor sets both to null.
        /// </summary>
        private float? xOffset;
        private float? yOffset;

        public RalteroBonusGameDescriptor(string gameId)
        {
            Validation.CheckString(gameId, "gameId");

            GameId = gameId;
            GameMetricPath = "/empty";

            Title = "Title";
            RalteroBoostsEnabled = true;
            PrimaryScene = string.Empty;
            State = GameState.Installed;

            BuyButtonXoffset = null;
            BuyButtonYoffset = null;
        }

        public event EventHandler<ValueChangedEventArgs<GameState>> StateChanged
        {
            add
            {
                // Delegates are immutable, so each attempt builds a combined delegate from a
                // snapshot. CompareExchange installs it only if the field still holds that
                // snapshot; otherwise the loop retries with the value it returned, so a concurrent
                // add is not lost.
                EventHandler<ValueChangedEventArgs<Raltero.Api.GameState>> oldHandler;
                EventHandler<ValueChangedEventArgs<Raltero.Api.GameState>> currentHandler = this.stateChanged;

                do
                {
                    oldHandler = currentHandler;
                    EventHandler<ValueChangedEventArgs<Raltero.Api.GameState>> newHandler = oldHandler + value;

                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.stateChanged, newHandler, oldHandler);
                }
                while(currentHandler != oldHandler);
            }

            remove
            {
                EventHandler<ValueChangedEventArgs<GameState>> oldHandler;
                EventHandler<ValueChangedEventArgs<GameState>> currentHandler = this.stateChanged;

                do
                {
                    oldHandler = currentHandler;
                    // Removing a handler that is not in the list leaves it unchanged, and removing
                    // the last one sets the field to null.
                    EventHandler<ValueChangedEventArgs<GameState>> newHandler = oldHandler - value;

                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.stateChanged, newHandler, oldHandler);
                }
                while(currentHandler != oldHandler);
            }
        }

        public string GameId { get; private set; }

        public string GameMetricPath { get; private set; }

        public string VersionId
        {
            get
            {
                return this.gameVersion;
            }
        }

        #pragma warning disable 0809

        /// <summary>
        /// Kept for older callers and always returns true.
        /// </summary>
        [Obsolete("This property has been deprecated. Use IsRalteroEnabled(RalteroDeviceInfo) instead.")]
        public bool RalteroEnabled
        {
            get
            {
                return true;
            }
        }

        #pragma warning restore

        /// <summary>
        /// Returns true for any device info, so RalteroDisabledMessage below has no reason to
        /// report.
        /// </summary>
        public bool IsRalteroEnabled(RalteroDeviceInfo deviceInfo)
        {
            return true;
        }

        public string RalteroDisabledMessage(RalteroDeviceInfo deviceInfo)
        {
            return string.Empty;
        }

        public bool RalteroBoostsEnabled { get; private set; }

        public string Title { get; private set; }

        public string PrimaryScene { get; private set; }

        public GameState State { get; private set; }

        /// <summary>
        /// These setters are write-only and private, so the offsets can only be set from inside the
        /// class.
        /// </summary>
        private float? BuyButtonXoffset
        {
            set
            {
                this.xOffset = value;
            }
        }

        private float? BuyButtonYoffset
        {
            set
            {
                this.yOffset = value;
            }
        }

        /// <summary>
        /// No extensions are supported: HasExtension is false for any name, and GetExtension
        /// returns null for any name and type.
        /// </summary>
        public bool HasExtension(string extensionName)
        {
            return false;
        }

        public T GetExtension<T>(string extensionName) where T : class
        {
            return null;
        }

        public bool HasExtensions
        {
            get
            {
                return false;
            }
        }
    }
}
