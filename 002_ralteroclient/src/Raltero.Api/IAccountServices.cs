using Raltero.Utils;

namespace Raltero.Api {
 /// <summary>
 /// Provides methods for managing user accounts on the RALTERO service.
 /// </summary>
 public interface IAccountServices {

  /// <summary>
  /// Registers a new user for RALTERO.
  /// </summary>
  /// <param name="username">The new user's username.</param>
  /// <param name="password">The new user's password.</param>
  /// <param name="email">The new user's email address.</param>
  /// <param name="clientHandler">A block of code to be executed after the service call completes.
  /// The handler should expect to receive the login information for the new
  /// user as its parameter - <see cref="GetResultAsLoginInfo()"/> will
  /// return the login information in the parameter.</param>
  void RegisterUser(string username, string password, string email, Raltero.Utils.AsyncResultHandler clientHandler);

  /// <summary>
  /// Registers a new user for RALTERO
  /// </summary>
  /// <param name="username">The new user's username.</param>
  /// <param name="password">The new user's password.</param>
  /// <param name="email">The new user's email address.</param>
  /// <param name="externalUserData">External user data received from the login provider's register UI.</param>
  /// <param name="clientHandler">A block of code to be executed after the service call completes.
  /// The handler should expect to receive the login information for the new
  /// user as its parameter - <see cref="GetResultAsLoginInfo()"/> will
  /// return the login information in the parameter.</param>
  void RegisterExternalUser(string username, string password, string email, IExternalUserData externalUserData, Raltero.Utils.AsyncResultHandler clientHandler);

  /// <summary>
  /// Registers a new user as a guest.
  /// </summary>
  /// <param name="clientHandler">A block of code to be executed after the service call completes.
  /// The handler should expect to receive the login information for the new
  /// user as its parameter - <see cref="GetResultAsLoginInfo()"/> will
  /// return the login information in the parameter.</param>
  void RegisterGuestUser(Raltero.Utils.AsyncResultHandler clientHandler);

  /// <summary>
  /// Resets the password for the specified user.
  /// </summary>
  /// <param name="email">The email address of the user whose password is being reset.</param>
  /// <param name="clientHandler">A block of code to be executed after the service call completes.
  /// The handler should expect to receive the login information for the new
  /// user as its parameter - <see cref="GetResultAsLoginInfo()"/> will
  /// return the login information in the parameter.</param>
  void ResetPassword(string email, Raltero.Utils.AsyncResultHandler clientHandler);

  /// <summary>
  /// Adjusts the user's token balance by the specified amount.
  /// </summary>
  /// <param name="userSession">The user session.</param>
  /// <param name="adjustment">The adjustment amount.</param>
  /// <param name="gameDescriptor">The game in which the adjustment took place.</param>
  /// <param name="clientHandler">A block of code to be executed after the service call completes.
  /// The handler should expect to receive a transaction id (string) as the result.</param>
  void AdjustPlayerTokenBalance(IUserSession userSession, long adjustment, IGameDescriptor gameDescriptor, Raltero.Utils.AsyncResultHandler clientHandler = null);
  
  /// <summary>Convenience method to logout the user.</summary>
  /// <exception cref="Exception">Throw if user session is null.</exception>
  void Logout(IUserSession userSession);
 }
}
