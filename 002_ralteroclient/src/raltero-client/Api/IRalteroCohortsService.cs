using System;
using System.Collections.Generic;

namespace Raltero.Api
{
	/// <summary>
	/// RALTERO service providing access to client cohort information.
	/// </summary>
	[Obsolete]
	public interface IRalteroCohortsService
	{
		/// <summary>
		/// Dictionary of key-value pairs of cohort information pulled from RALTERO servers.
		/// </summary>
		Dictionary <string, System.Object> CohortsDictionary { get; }

		/// <summary>
		/// Gets a boolean value associated with the specified cohort name. If the cohort is not
		/// found an exception is thrown.
		/// </summary>
		/// <param name="cohortName">Cohort name of boolean value being sought.</param>
		/// <returns>A boolean value associated with the cohort name.</returns>
		bool GetBooleanCohort(string cohortName);

		/// <summary>
		/// Gets a string value associated with the specified cohort name. If the cohort is not
		/// found an exception is thrown.
		/// </summary>
		/// <param name="cohortName">Cohort name of string value being sought.</param>
		/// <returns>A string value associated with the cohort name.</returns>
		string GetStringCohort(string cohortName);

		/// <summary>
		/// Adds service call response data to the stored cohorts dictionary.
		/// <list type="table">
		/// <listheader>
		/// <term>Cohort names</term>
		/// <description>Expected cohort names from set``type``. Response dictionary should contain these cohort names.</description>
		/// </listheader>
		/// <item>
		/// <term>TutorialComplete</term>
		/// <description>TutorialComplete</description>
		/// </item>
		/// <item>
		/// <term>NAGuest</term>
		/// <description>NAGuest</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="cohortData">Clientside cohort data pulled from server.</param>
		/// <param name="type">Service call type that is enumerated by client.</param>
		/// <param name="forceAdd">A bool value that forces a cohort to be added to the stored cohorts dictionary. Defaults to false.</param>
		void AddCohortData(Dictionary <string, object> cohortData, Enum type, bool forceAdd = false);

		/// <summary>
		/// Remove a cohort from the stored cohorts dictionary.
		/// </summary>
		/// <param name="type">Enumerated type of cohort.</param>
		void RemoveCohortData(Enum type);

		/// <summary>
		/// Determines if the supplied user is allowed to play said game based on cohort data.
		/// </summary>
		/// <param name="gameDescriptor">Game Descriptor of the game to check.</param>
		/// <returns>A boolean value indicating whether or not the user can play the game.</returns>
		[Obsolete]
		bool CanUserPlayGame(IGameDescriptor gameDescriptor);
	}
}
