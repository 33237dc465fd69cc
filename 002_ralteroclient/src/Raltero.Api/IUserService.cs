using System;
using Raltero.Utils.Events;

namespace Raltero.Api
{
    /// <summary>
    /// Interface provides methods to interact with constructing a user object from a user session.
    /// </summary>
    public interface IUserService
    {
        event EventHandler<ValueChangedEventArgs<IUser>> UserActivating;
        event EventHandler<ValueChangedEventArgs<IUser>> UserActivated;

        event EventHandler<ValueChangedEventArgs<IUser>> UserDeactivating;
        event EventHandler<ValueChangedEventArgs<IUser>> UserDeactivated;

        event EventHandler<EventArgs> SessionTimeout;

        IUser ActiveUser { get; set; }

        IExternalUserData ExternalUserData { get; set; }

        void Logout();

        IUser CreateUser(IUserSession userSession);

        void UpdateUserTokenBalance();
    }
}
