using System;

using Raltero.Utils.Events;

namespace Raltero.Api
{
 /// <summary>Defiines the core application services.</summary>
 public interface ICoreApplication {
  /// <summary>
  /// Indicates whether the application supports debug settings.
  /// </summary>
  bool IsDebug { get; }

  /// <summary>
  /// Get the current token balance for application purchases.
  /// </summary>
  /// <returns>Long value representing the current application token balance.</returns>
  long GetTokenBalance();

  /// <summary>
  /// Adjusts the token balance for wagering, immediately updating
  /// balance displays and updating the server balance during the
  /// next matchstate update.
  /// </summary>
  void AdjustForWager(long amount);

  /// <summary>
  /// Adjusts the token balance for winnings, immediately updating
  /// balance displays and updating the server balance during the
  /// next matchstate update.
  /// </summary>
  void AdjustForWinnings(long amount);

  /// <summary>
  /// Adjusts the token balance for winnings, immediately updating
  /// balance displays and updating the server balance during the
  /// next matchstate update.
  /// </summary>
  void AdjustForWinnings(long amount, string gameId);

  /// <summary>
  /// Determines whether the user can wager the specified amount.
  /// </summary>
  /// <param name="amount">Amount of the wager.</param>
  /// <returns>Bool value that indicates whether the user can wager the specified amount.</returns>
  bool UserCanWager(long amount);

  /// <summary>
  /// Shows the application help screen, if the game doesn't supply
  /// it's own help screen.
  /// </summary>
  void ShowHelp();

  /// <summary>Fires when the token balance has changed.</summary>
  event EventHandler<ValueChangedEventArgs<long>> TokenBalanceChanged;

  /// <summary>
  /// Fires when showing the Help screen, meant for the game to pick it up
  /// and show its custom help screen.
  /// </summary>
  event EventHandler<EventArgs> ShowHelpScreen;

  /// <summary>Fires when the app is about to launch a game.</summary>
  event EventHandler<ValueChangedEventArgs<string>> GameActivating;

  /// <summary>Fires when the app is about to exit a game.</summary>
  event EventHandler<ValueChangedEventArgs<string>> GameDeactivating;
 }
}
