namespace Ixviro.V1_1
{
    //marks a component whose setup the editor checks and warns about.
    public interface IWarnable
    {
    }
}
