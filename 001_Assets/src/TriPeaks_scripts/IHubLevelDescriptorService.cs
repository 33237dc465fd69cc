// names the scene the hub loads after login ("dashboard" for the login dashboard)
public interface IHubLevelDescriptorService
{
  string sceneAfterLogin { get; }
}
