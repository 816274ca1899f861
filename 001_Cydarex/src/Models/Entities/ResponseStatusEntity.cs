/*
 * Pairs a success flag with an error message string.
 */
namespace Cydarex.Models.Entities
{
    public class ResponseStatusEntity
    {
        public string ErrorMessage { get; set; }
        public bool IsSuccess { get; set; }
    }
}
