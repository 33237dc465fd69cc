/**
 * The response object for recommending clubs for a user to join.
 * For now, only clubs paired with a basic set of perks is exposed.
 */
public class ClubRecommendationModel : GAEMetaDataModel
{
    public ClubModel[] clubs;
    public ClubPerksModel[] perks;
}
