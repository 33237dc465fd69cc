// Stands in for the Crittercism SDK's CrittercismConfig: holds the version name given.
public class CrittercismConfig
{
    string customVersionName;

    public void SetCustomVersionName(string customVersionName)
    {
        this.customVersionName = customVersionName;
    }
}
