/**
 * The response object for searching for a club to join within the context of
 * a specific user.  The searching is implemented to allow for segmenting of
 * the total list of search results via a location indicator "cursor" that
 * the client looses track of within the response.
 */
public class ClubSearchModel : GAEMetaDataModel
{
    public ClubModel[] clubs;
    public ClubPerksModel[] perks;
    public string cursor;
    public bool exactSearch;
}
