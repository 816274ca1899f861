/*
 * Holds an access token string with its lifetime in ExpiresIn and its issue and expiry times.
 */
using System;

namespace Cydarex.Models.Entities
{
    public class AccessTokenEntity
    {
        public string AccessToken { get; set; }
        
        public int ExpiresIn { get; set; }
        
        public DateTime Issued { get; set; }
        
        public DateTime Expires { get; set; }
     }
}
