namespace ObmeLia.Communication
{
    /// <summary>
    /// HTTP status codes the local handlers answer with.
    /// </summary>
    public enum StatusCode
    {
        Ok = 200,
        NoContent = 204,
        BadRequest = 400
    }
}
