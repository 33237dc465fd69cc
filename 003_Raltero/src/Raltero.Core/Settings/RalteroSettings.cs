/*
 * Keeps application-wide settings in an auto-committing cached store in the user folder and tracks
 * the most recent login there. OnStart and OnStop add and remove a dependency on the user service.
 * The handler then subscribes or unsubscribes both user events. Activation stores a fresh
 * LoginRecord built from the user's session, and deactivation sets the last login to null.
 * Subscriptions to SettingChanged are passed straight through to the store, so listeners see its
 * changes directly.
 */
namespace Raltero.Core.Settings
{
    using System.Collections.Generic;
    using System.IO;

    using Raltero.Api;
    using Raltero.Utils.Collections;
    using Raltero.Utils.Events;
    using Raltero.Utils.Services;

    public class RalteroSettings : IRalteroSettings, IServiceExtender
    {
        private const string LoginRecordKey = "LoginRecord";

        private CachedSettings settings;

        public RalteroSettings()
        {
            this.settings = new CachedSettings(Path.Combine(RalteroApplication.UserFolder, "raltero.settings"));
            this.settings.AutoCommit = true;
        }

        public event System.EventHandler<ItemChangeEventArgs<string, object>> SettingChanged
        {
            add
            {
                this.settings.SettingChanged += value;
            }

            remove
            {
                this.settings.SettingChanged -= value;
            }
        }

        public ILoginRecord LastLogin
        {
            get
            {
                object item;
                this.settings.TryGetProperty(RalteroSetting.LastLogin.ToString(), out item);
                // A stored value that is not already a record is treated as its dictionary form
                // and wrapped. If it is not a dictionary either, the wrapper receives null.
                if (item != null && !(item is ILoginRecord))
                {
                    item = new LoginRecord(item as Dictionary<string, object>);
                }
                
                return item as ILoginRecord;
            }
            set
            {
                this.settings[RalteroSetting.LastLogin.ToString()] = value;
            }
        }

        public void OnStart(IServiceDiscovery serviceProvider)
        {
            RalteroApplication.Instance.AddDependency<IUserService>(HandleUserServiceChanged);
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            RalteroApplication.Instance.RemoveDependency<IUserService>(HandleUserServiceChanged);
        }

        /// <summary>
        /// One handler serves both directions, so the two subscriptions and the two removals stay
        /// paired on the same service instance.
        /// </summary>
        private void HandleUserServiceChanged(IUserService userService, bool isAdded)
        {
            if (isAdded)
            {
                userService.UserActivated += this.HandleUserActivated;
                userService.UserDeactivated += this.HandleUserDeactivated;
            }
            else
            {
                userService.UserActivated -= this.HandleUserActivated;
                userService.UserDeactivated -= this.HandleUserDeactivated;
            }
        }

        private void HandleUserDeactivated(object sender, ValueChangedEventArgs<IUser> e)
        {
            this.LastLogin = null;
        }

        private void HandleUserActivated(object sender, ValueChangedEventArgs<IUser> e)
        {
            // The record copies the session's fields and stamps the current UTC time at the moment
            // of activation.
            this.LastLogin = new LoginRecord(e.Value.UserSession);
        }
    }
}
