namespace Elbenor.Enums
{
    /// <summary>
    /// Result states the app sets itself; kept apart from the server's RegistrationState values, so
    /// an error never reads as a decline.
    /// </summary>
    public static class ResultState
    {
        public const int Error = -1;
    }
}
