namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Keys of values kept in LocalStorageHelper.
    /// </summary>
    public static class LocalStorageKeys
    {
        public const string EmployeeId = "EmployeeId";
        public const string DataAccessTools = "DataAccessTools";
        public const string AccessToken = "AccessToken";
        public const string LastActiveDateTime = "LastActiveDateTime";
    }
}
