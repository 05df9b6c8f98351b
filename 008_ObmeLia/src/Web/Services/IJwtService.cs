/*
 * Parses a JWT string's payload into a caller-chosen type T.
 */
namespace ObmeLia.Web.Services
{
    public interface IJwtService
    {
        T ParseJwtPayload<T>(string jwtString);
    }
}
