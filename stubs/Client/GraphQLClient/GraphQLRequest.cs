// Stand-in for GraphQL.Primitives (namespace GraphQL) as used through GraphQL.Client: the request is a dictionary
// whose "query", "variables" and "operationName" entries back the properties, so that extra entries added later
// (GraphQLHttpRequest["data"], ["extensions"]) serialize with it; the response carries Data and Errors.
using System.Collections.Generic;

namespace GraphQL
{
    public class GraphQLRequest : Dictionary<string, object>
    {
        public GraphQLRequest()
        {
            this["query"] = null;
            this["variables"] = null;
            this["operationName"] = null;
        }

        public GraphQLRequest(GraphQLRequest other)
        {
            foreach (var entry in other)
                this[entry.Key] = entry.Value;
        }

        public string Query
        {
            get => TryGetValue("query", out var value) ? value as string : null;
            set => this["query"] = value;
        }

        public object Variables
        {
            get => TryGetValue("variables", out var value) ? value : null;
            set => this["variables"] = value;
        }

        public string OperationName
        {
            get => TryGetValue("operationName", out var value) ? value as string : null;
            set => this["operationName"] = value;
        }
    }

    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
        public GraphQLError[] Errors { get; set; }
    }

    /// <summary>
    /// Only Message is read here; the library's error also carries Locations, Path and Extensions.
    /// </summary>
    public class GraphQLError
    {
        public string Message { get; set; }
    }
}
