/// <summary>
/// The agents.json resources of the service, named CryptoService.Resources.{Scheme}.agents.json.
/// </summary>
public enum Scheme
{
    Valnovan,
    WindowsManagement
}
