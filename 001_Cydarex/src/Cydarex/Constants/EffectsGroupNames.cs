/*
 * Holds the single group name shared by the app's effects.
 */
namespace Cydarex.Constants
{
    public static class EffectsGroupNames
    {
        public const string EFFECTS_GROUP_NAME = "Cydarex";
    }
}
