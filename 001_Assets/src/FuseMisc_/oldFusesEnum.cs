/*
 * Declares plain enumerations for account kinds, error results, gender and in-app purchase states,
 * with no logic of their own.
 */
namespace FuseMisc {

public enum AccountType
{
	NONE,
	GAMECENTER,
	FACEBOOK,
	TWITTER,
	OPENFEINT,
	USER,
	EMAIL,
	DEVICE_ID,
	GOOGLE_PLAY
};

public enum FuseError
{
	/// <summary>
	/// Values number implicitly from zero, so NONE is 0 and UNDEFINED is 7.
	/// </summary>
	NONE,
	NOT_CONNECTED,
	REQUEST_FAILED,
	SERVER_ERROR,
	BAD_DATA,
	SESSION_FAILURE,
	INVALID_REQUEST,
	UNDEFINED
};

public enum Gender
{
    UNKNOWN,
    MALE,
    FEMALE,
    UNDECIDED,
    WITHHELD,
};

public enum IAPState
{
  /// <summary>
  /// PURCHASED is 0, the default value of an unset IAPState.
  /// </summary>
  PURCHASED, 
  CANCELED,
  REFUNDED
};
}
