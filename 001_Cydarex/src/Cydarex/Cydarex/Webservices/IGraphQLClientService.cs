/*
 * GraphQL transport used with the caller's token: queries and create or update mutations return a
 * GraphQLResponseEntity.
 */
using System.Threading.Tasks;
using GraphQL;
using Cydarex.Models.Entities;

namespace Cydarex.Webservices
{
    public interface IGraphQLClientService
    {
        Task<GraphQLResponseEntity> GraphQLQuery(string token, GraphQLRequest queryRequest);

        Task<GraphQLResponseEntity> GraphQLMutationCreate(string token, GraphQLRequest queryRequest);

        Task<GraphQLResponseEntity> GraphQLMutationUpdate(string token, GraphQLRequest queryRequest);

        /// <summary>
        /// The chat subscription methods return only a Task, with no result.
        /// </summary>
        Task GraphQLSubscriptionToSendMessage(string token);

        Task GraphQLSubscriptionAddUserToChat(string token);

        Task GraphQLSubscriptionDeleteUserFromChat(string token);

        Task GraphQLSubscriptionToChatEdited(string token);

        Task GraphQLSubscriptionToChatDeleted(string token);
    }
}
