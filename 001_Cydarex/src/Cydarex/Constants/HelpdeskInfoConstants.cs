namespace Cydarex.Constants
{
    /// <summary>
    /// Contact details of the helpdesk, used by the "contact us" e-mail and phone actions of the error views.
    /// </summary>
    public static class HelpdeskInfoConstants
    {
        public const string ContactNumber = "+44 20 7946 0000";
        public const string Email = "support@company.example";
    }
}
