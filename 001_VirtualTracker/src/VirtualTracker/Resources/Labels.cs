/*
 * Fixed English texts for the app's screens, each a static read-only property that returns the
 * same literal on every read, so nothing here changes at run time.
 */
namespace VirtualTracker.Resources
{
    /// <summary>
    /// The app's texts (English).
    /// </summary>
    public static class Labels
    {
        public static string Ok => "OK";
        public static string Next => "Next";
        public static string GetStarted => "Get started";
        public static string SkipTour => "Skip";
        public static string Journey => "Journey";
        public static string Description => "Your onboarding journey, one step at a time. Select a step to see its tasks.";
        public static string FirstDayStep => "First Day";
        public static string HealthScreeningLabel => "Health Screening";
        public static string CompleteHealthScreeningTitle => "Complete Health Screening";
        public static string BadgeVerification => "Badge Verification";
        public static string ReviewFirstDayScheduleTitle => "Review First Day Schedule";
        public static string ConnectWithYourManagerTitle => "Connect With Your Manager";
        public static string CultureGuideTitle => "Culture Guide";
        public static string CheckBackSoon => "Check back soon: your appointment details will be shown here.";
        /// <summary>
        /// Holds a {0} placeholder for string.Format; filling it with "Badge Verification" gives
        /// "The due date for Badge Verification is approaching."
        /// </summary>
        public static string DuedateApproachingString => "The due date for {0} is approaching.";
        /// <summary>
        /// Ends at "Step" with no trailing space or punctuation, so any text appended to it needs
        /// its own separator.
        /// </summary>
        public static string FirstStepCompleteText => "Congratulations! You have completed Step";
        public static string FirstTaskCompleteText => "Congratulations! You have completed your first task.";
        public static string WelcomeToFamily => "Welcome to the family";
        public static string WelcomeToFamily_Desc => "We are glad you are joining us. This app guides you through everything before your first day.";
        public static string TrackProgress => "Track your progress";
        public static string TrackProgress_Desc => "See each step of your onboarding, its tasks and their due dates, and mark them done as you go.";
        public static string GetSupport => "Get support";
        public static string GetSupport_Desc => "Your hiring manager and the onboarding team are one tap away whenever you need help.";
        public static string WelcomeProvidence => "Welcome to Providence";
        /// <summary>
        /// The name ends in Dec, not _Desc like its neighbours, and bindings must use it exactly as
        /// spelled.
        /// </summary>
        public static string WelcomeProvidenceDec => "Watch a short welcome from our team.";
        public static string SupportContactLabel => "Onboarding Support";
        /// <summary>
        /// HMPhoneOopsTitle and OopsErrorTitle hold the same text but are separate properties, so
        /// changing one leaves the other as it is.
        /// </summary>
        public static string HMPhoneOopsTitle => "Oops!";
        public static string PhoneNumberInvalidMessage => "This phone number is not valid.";
        /// <summary>
        /// EmailSubject and EmailBody are unescaped plain text; their spaces, colon and commas need
        /// encoding if they are placed in a mailto URI.
        /// </summary>
        public static string EmailSubject => "Onboard Me: question";
        public static string EmailBody => "Hello, I have a question about my onboarding.";
        public static string DigitalAccess_Desc => "The tools and systems you have access to. New ones are marked as new.";
        public static string NoAccessYet => "No access yet";
        public static string NoDigitalAccessYet_Desc => "Your digital access will be listed here once it is set up.";
        public static string NoFacilityAccessYet_Desc => "Your facility access will be listed here once it is set up.";
        public static string NoNotificationsYet => "No notifications yet";
        public static string NoNotificationsYet_Desc => "Updates about your onboarding will show up here.";
        public static string NoConnectionTitle => "No connection";
        public static string NoConnectionMessage => "You are offline. Please check your network connection.";
        public static string NoInternetTitle => "No Internet";
        public static string NoInternetMessage => "Please check your Internet connection and try again.";
        public static string OopsErrorTitle => "Oops!";
        public static string OopsErrorMessage => "Something went wrong. Please try again later.";
    }
}
