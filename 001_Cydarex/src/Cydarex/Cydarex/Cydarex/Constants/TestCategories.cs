namespace Cydarex.Constants
{
    /// <summary>
    /// Category names for grouping tests. Each value matches its constant name.
    /// </summary>
    public static class TestCategories
    {
        public const string Managers = "Managers";
        public const string Webservices = "Webservices";
        // Any class that contains calls to aws goes here. 
        // E.g. AmazonSnsService, KeyValueService, S3Service, CognitoClient etc...
        public const string Services = "Services";
    }
}
