// Stand-in for AWSSDK.CognitoIdentityProvider (namespace Amazon.CognitoIdentityProvider.Model, plus the
// AuthFlowType / ChallengeNameType constants of Amazon.CognitoIdentityProvider): the request and response models
// of the operations the app calls, with the AWS member names, so that they serialize to the AWS JSON 1.1 bodies.
// Responses derive from AWSSDK.Core's AmazonWebServiceResponse (HttpStatusCode, ResponseMetadata).
using System;
using System.Collections.Generic;
using Amazon.Runtime;
using Newtonsoft.Json;

namespace Amazon.CognitoIdentityProvider
{
    /// <summary>
    /// This declares only three flow values as fields, while the SDK type also has others, such as
    /// CUSTOM_AUTH.
    /// </summary>
    public class AuthFlowType : ConstantClass
    {
        public static readonly AuthFlowType USER_PASSWORD_AUTH = new AuthFlowType("USER_PASSWORD_AUTH");
        public static readonly AuthFlowType USER_SRP_AUTH = new AuthFlowType("USER_SRP_AUTH");
        public static readonly AuthFlowType REFRESH_TOKEN_AUTH = new AuthFlowType("REFRESH_TOKEN_AUTH");

        public AuthFlowType(string value) : base(value) { }

        public static AuthFlowType FindValue(string value) => FindValue<AuthFlowType>(value);

        public static implicit operator AuthFlowType(string value) => FindValue(value);
    }

    /// <summary>
    /// This declares only two challenge names, while the SDK type also has the MFA and custom
    /// challenges.
    /// </summary>
    public class ChallengeNameType : ConstantClass
    {
        public static readonly ChallengeNameType NEW_PASSWORD_REQUIRED = new ChallengeNameType("NEW_PASSWORD_REQUIRED");
        public static readonly ChallengeNameType PASSWORD_VERIFIER = new ChallengeNameType("PASSWORD_VERIFIER");

        public ChallengeNameType(string value) : base(value) { }

        public static ChallengeNameType FindValue(string value) => FindValue<ChallengeNameType>(value);

        public static implicit operator ChallengeNameType(string value) => FindValue(value);
    }

    /// <summary>Writes a ConstantClass as its string value and reads it back through the type's FindValue.</summary>
    internal sealed class ConstantClassJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(ConstantClass).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => writer.WriteValue(((ConstantClass)value).Value);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var find = objectType.GetMethod("FindValue", new[] { typeof(string) });
            return find.Invoke(null, new object[] { reader.Value?.ToString() });
        }
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AttributeType
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// This keeps only the three tokens, while the SDK type also carries ExpiresIn and TokenType,
    /// so those fields of a response are dropped when it is read.
    /// </summary>
    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class InitiateAuthRequest
    {
        public AuthFlowType AuthFlow { get; set; }
        public Dictionary<string, string> AuthParameters { get; set; } = new Dictionary<string, string>();
        public string ClientId { get; set; }
    }

    public class InitiateAuthResponse : AmazonWebServiceResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
        public ChallengeNameType ChallengeName { get; set; }
        public Dictionary<string, string> ChallengeParameters { get; set; } = new Dictionary<string, string>();
        public string Session { get; set; }
    }

    public class RespondToAuthChallengeRequest
    {
        public ChallengeNameType ChallengeName { get; set; }
        public Dictionary<string, string> ChallengeResponses { get; set; } = new Dictionary<string, string>();
        public string ClientId { get; set; }
        public string Session { get; set; }
    }

    public class RespondToAuthChallengeResponse : AmazonWebServiceResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
        public ChallengeNameType ChallengeName { get; set; }
        public Dictionary<string, string> ChallengeParameters { get; set; } = new Dictionary<string, string>();
        public string Session { get; set; }
    }

    public class GetUserRequest
    {
        public string AccessToken { get; set; }
    }

    public class GetUserResponse : AmazonWebServiceResponse
    {
        public List<AttributeType> UserAttributes { get; set; } = new List<AttributeType>();
        public string Username { get; set; }
    }

    public class ChangePasswordRequest
    {
        public string AccessToken { get; set; }
        public string PreviousPassword { get; set; }
        public string ProposedPassword { get; set; }
    }

    public class ChangePasswordResponse : AmazonWebServiceResponse
    {
    }

    public class ForgotPasswordRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
    }

    public class ForgotPasswordResponse : AmazonWebServiceResponse
    {
    }

    public class ConfirmForgotPasswordRequest
    {
        public string ClientId { get; set; }
        public string ConfirmationCode { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
    }

    public class ConfirmForgotPasswordResponse : AmazonWebServiceResponse
    {
    }
}
