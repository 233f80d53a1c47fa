namespace VirtualTracker.Services
{
    public static class C
    {
        public const string RefreshInstructions = "RefreshInstructions";
    }
}
