// Stand-in for GraphQL.Client.Abstractions (IGraphQLClient, IGraphQLJsonSerializer, IGraphQLWebsocketJsonSerializer)
// and GraphQL.Client.Serializer.Newtonsoft (NewtonsoftJsonSerializer). Requests are written with camel-cased names;
// answers are read with dates left as strings, so that a Data object (a JObject when T is object) serializes back to
// the JSON the server sent.
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GraphQL.Client.Abstractions
{
    public interface IGraphQLClient
    {
    }

    public interface IGraphQLJsonSerializer
    {
        string SerializeToString(GraphQLRequest request);
        Task<TResponse> DeserializeFromUtf8StreamAsync<TResponse>(Stream stream, CancellationToken cancellationToken);
    }

    /// <summary>Also writes and reads the websocket protocol messages.</summary>
    public interface IGraphQLWebsocketJsonSerializer : IGraphQLJsonSerializer
    {
        byte[] SerializeToBytes(object message);
        TMessage DeserializeFromUtf8Bytes<TMessage>(byte[] utf8);
    }
}

namespace GraphQL.Client.Serializer.Newtonsoft
{
    using GraphQL.Client.Abstractions;

    public class NewtonsoftJsonSerializer : IGraphQLWebsocketJsonSerializer
    {
        /// <summary>
        /// There is no enum converter here, while the library's default settings write enums in
        /// CONSTANT_CASE.
        /// </summary>
        readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            DateParseHandling = DateParseHandling.None,
        };

        public string SerializeToString(GraphQLRequest request) => JsonConvert.SerializeObject(request, _settings);

        public byte[] SerializeToBytes(object message) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, _settings));

        public TMessage DeserializeFromUtf8Bytes<TMessage>(byte[] utf8)
            => JsonConvert.DeserializeObject<TMessage>(Encoding.UTF8.GetString(utf8), _settings);

        public async Task<TResponse> DeserializeFromUtf8StreamAsync<TResponse>(Stream stream, CancellationToken cancellationToken)
        {
            using var reader = new StreamReader(stream, Encoding.UTF8);
            var text = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TResponse>(text, _settings);
        }
    }
}
