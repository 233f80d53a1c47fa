namespace VirtualTracker.Helpers.Messaging
{
    /// <summary>
    /// Message names sent through MessagingCenter.
    /// </summary>
    public static class MessagingCenterHelper
    {
        /// <summary>Asks for an instruction's paragraph (text block) to be shown.</summary>
        public const string DisplayParagraphMessageCenterType = "DisplayParagraph";

        /// <summary>Asks for the instructions to be refreshed after an instruction step changed.</summary>
        public const string RefreshInstructions = "RefreshInstructions";
    }
}
